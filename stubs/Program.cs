// Stand-in for the XrmToolBox host's start: loads the plug-in named on the command line, connects it to
// the connection file and an Organization stand-in holding the entity names given after it, and shows it.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using McTools.Xrm.Connection;

namespace XrmToolBox
{
    public static class Program
    {
        // XrmToolBox.exe PLUGIN.dll CONNECTION.xml [ENTITY ...]
        [STAThread]
        public static void Main(string[] args)
        {
            var pluginType = Assembly.LoadFrom(args[0]).GetTypes().First(t => t.IsSubclassOf(typeof(PluginBase)) && !t.IsAbstract);
            var plugin = (PluginBase)Activator.CreateInstance(pluginType);

            using (var file = File.OpenRead(args[1]))
            {
                plugin.ConnectionDetail = (ConnectionDetail)new XmlSerializer(typeof(ConnectionDetail)).Deserialize(file);
            }
            plugin.Service = new Organization(args.Skip(2).ToArray());

            var logo = new PictureBox { Image = plugin.PluginLogo, SizeMode = PictureBoxSizeMode.AutoSize };
            plugin.Top = logo.Height;
            var window = new Form { Text = pluginType.Name, ClientSize = new System.Drawing.Size(plugin.Width, logo.Height + plugin.Height) };
            window.Controls.Add(logo);
            window.Controls.Add(plugin);
            Application.Run(window);
        }
    }
}
