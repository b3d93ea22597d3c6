using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using McTools.Xrm.Connection;
using Norverel.Tool.URLBuilder;
using Xunit;
using XrmToolBox;

public class UrlBuilderTests
{
    /// <summary>
    /// This fixed GUID text is both typed into the plug-in and expected in the URLs, so the plug-in
    /// must pass it through unchanged.
    /// </summary>
    const string Guid = "5b8a1c2e-0000-4000-8000-000000000001";

    // The plug-in as the host starts it: created, connected, and shown in a window until its entity list is loaded.
    static UrlBuilder Start(ConnectionDetail connection, Organization service)
    {
        var plugin = new UrlBuilder { ConnectionDetail = connection, Service = service };
        var window = new Form();
        window.Controls.Add(plugin);
        // Showing the window raises the UserControl's Load event, and the loop below pumps
        // messages so the background load and its UI-thread callback can finish.
        window.Show();
        // The child controls must be direct children with these names, or this lookup gives null
        // and the loop throws.
        var list = (ComboBox)plugin.Controls["EntityNameDdl"];
        // Waits at most 500 × 10 ms, about 5 seconds, and stops as soon as a DataSource is set; if
        // none is ever set, the plug-in is returned anyway.
        for (var i = 0; i < 500 && list.DataSource == null; i++)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
        return plugin;
    }

    static string[] Entities(UrlBuilder plugin) =>
        ((ComboBox)plugin.Controls["EntityNameDdl"]).Items.Cast<string>().ToArray();

    // Runs act, closing each message box that it shows; answers whether one was shown.
    static bool Messages(Action act)
    {
        var message = false;
        var timer = new System.Windows.Forms.Timer { Interval = 100 };
        // Every 100 ms while act pumps messages, each open modal form is counted and closed.
        timer.Tick += (s, e) =>
        {
            // ToList copies the forms first, because closing one removes it from OpenForms while
            // the loop is still going over it.
            foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
            {
                message = true;
                form.Close();
            }
        };
        timer.Start();
        act();
        timer.Stop();
        return message;
    }

    // Clicks Generate URL with the GUID given; answers the URL box and whether a message box was shown (and closed).
    static (string Url, bool Message) Generate(UrlBuilder plugin, string guid)
    {
        plugin.Controls["RecordGuidTextBox"].Text = guid;
        var message = Messages(() => ((Button)plugin.Controls["GenerateButton"]).PerformClick());
        return (plugin.Controls["GeneratedUrlTextBox"].Text, message);
    }

    static ConnectionDetail OnPremises(string port) =>
        new ConnectionDetail { ServerName = "srv", ServerPort = port, Organization = "org1" };

    [Fact]
    public void StartShowsTheLogo()
    {
        Assert.NotNull(Start(OnPremises("5555"), new Organization("contact")).PluginLogo);
    }

    [Fact]
    public void LoadListsTheEntitiesSorted()
    {
        // The names are given out of order, so this checks that the list is sorted.
        Assert.Equal(new[] { "account", "contact" }, Entities(Start(OnPremises("5555"), new Organization("contact", "account"))));
    }

    [Fact]
    public void LoadWithNoMetadataNoServiceOrAFailedRequest()
    {
        Assert.Equal(new[] { "There is no Entity Available." }, Entities(Start(OnPremises("5555"), new Organization())));
        Assert.Empty(Entities(Start(OnPremises("5555"), null)));
        // An organization holding no list at all throws on the metadata request: the error is shown.
        UrlBuilder failed = null;
        // A single null passed to a params array gives a null array, so entityNames.Length throws
        // inside Execute; failed is assigned inside the lambda so it can be read afterwards.
        Assert.True(Messages(() => failed = Start(OnPremises("5555"), new Organization(null))));
        Assert.Empty(Entities(failed));
    }

    [Fact]
    public void GenerateBuildsTheOnPremisesUrl()
    {
        var result = Generate(Start(OnPremises("5555"), new Organization("contact")), Guid);
        Assert.Equal($"http://srv:5555/org1/main.aspx?etn=contact&pagetype=entityrecord&id={Guid}", result.Url);
        Assert.False(result.Message);
    }

    [Fact]
    public void GenerateForEachKindOfConnection()
    {
        var organization = new Organization("account");
        var online = new ConnectionDetail { UseSsl = true, UseOnline = true, OrganizationUrlName = "org1", ServerName = "crm.example.com" };
        // With Online and SSL set, the URL uses https, puts the organization URL name before the
        // server, and has no organization path.
        Assert.Equal($"https://org1.crm.example.com/main.aspx?etn=account&pagetype=entityrecord&id={Guid}", Generate(Start(online, organization), Guid).Url);
        var osdp = new ConnectionDetail { UseOsdp = true, OrganizationUrlName = "org1", ServerName = "crm.example.com" };
        Assert.Equal($"http://org1.crm.example.com/main.aspx?etn=account&pagetype=entityrecord&id={Guid}", Generate(Start(osdp, organization), Guid).Url);
        var ifd = new ConnectionDetail { UseSsl = true, UseIfd = true, ServerName = "org1.example.com", Organization = "org1" };
        // For IFD, the server name alone is the host.
        Assert.Equal($"https://org1.example.com/main.aspx?etn=account&pagetype=entityrecord&id={Guid}", Generate(Start(ifd, organization), Guid).Url);
        // An empty port leaves out ":port".
        Assert.Equal($"http://srv/org1/main.aspx?etn=account&pagetype=entityrecord&id={Guid}", Generate(Start(OnPremises(""), organization), Guid).Url);
    }

    [Fact]
    public void GenerateRefusesAnEmptyGuidOrThePlaceholderEntity()
    {
        Assert.Equal(("", true), Generate(Start(OnPremises("5555"), new Organization("contact")), ""));
        // With no entities, only the placeholder item can be picked, and it is refused like an
        // empty GUID.
        Assert.Equal(("", true), Generate(Start(OnPremises("5555"), new Organization()), Guid));
    }

    [Fact]
    public void OpenStartsTheUrlOrNothing()
    {
        var marker = Path.GetTempFileName();
        // The marker file is deleted so that, if it exists later, the script must have run.
        File.Delete(marker);
        var script = Path.GetTempFileName();
        // The script needs a Unix shell and chmod.
        File.WriteAllText(script, "#!/bin/sh\ntouch '" + marker + "'\n");
        System.Diagnostics.Process.Start("chmod", "+x " + script).WaitForExit();
        var plugin = Start(OnPremises("5555"), new Organization("contact"));
        var open = (Button)plugin.Controls["OpenButton"];

        // The URL box is still empty here, so this click must not throw; nothing else is checked.
        open.PerformClick();

        plugin.Controls["GeneratedUrlTextBox"].Text = script;
        open.PerformClick();
        // The started process runs on its own, so this waits up to about 5 seconds for the marker.
        for (var i = 0; i < 500 && !File.Exists(marker); i++)
        {
            Thread.Sleep(10);
        }
        Assert.True(File.Exists(marker));
    }
}
