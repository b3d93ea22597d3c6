// Stand-in for the XrmToolBox host's plug-in base class: only the members that the plug-in uses.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using McTools.Xrm.Connection;
using Microsoft.Xrm.Sdk;

namespace XrmToolBox
{
    public class PluginBase : UserControl
    {
        public IOrganizationService Service { get; set; }

        public ConnectionDetail ConnectionDetail { get; set; }

        public virtual Image PluginLogo { get { return null; } }

        // Runs work off the UI thread; the BackgroundWorker hands the result to callback back on the UI thread.
        public void WorkAsync(string message, Action<BackgroundWorker, DoWorkEventArgs> work, Action<RunWorkerCompletedEventArgs> callback, Action<ProgressChangedEventArgs> progressChanged, object argument, int messageWidth, int messageHeight)
        {
            var worker = new BackgroundWorker { WorkerReportsProgress = true };
            worker.DoWork += (s, e) => work(worker, e);
            worker.RunWorkerCompleted += (s, e) => callback(e);
            worker.ProgressChanged += (s, e) => progressChanged(e);
            worker.RunWorkerAsync(argument);
        }
    }
}
