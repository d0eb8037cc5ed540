/*
 * Is the object Outlook loads. The constructor stores Outlook's application and pane collection
 * and publishes itself through Globals. Outlook then asks it for the ribbon, startup builds the
 * add-in, and shutdown tears it down. At shutdown the ribbon goes first, and the pane collection
 * is marked disposed before the add-in's own Dispose removes its panes.
 */
using System;
using BrideDor.Utils;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using SyneDex.Ribbons;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace SyneDex.Project
{
    /// <summary>The object Outlook loads: it hands Outlook the ribbon, starts the add-in and shuts it down.</summary>
    public partial class ThisAddIn
    {
        private OutlookRibbon _ribbon;
        private OutlookAddIn _addIn;

        public ThisAddIn(Outlook.Application application, CustomTaskPaneCollection customTaskPanes)
        {
            Application = application;
            CustomTaskPanes = customTaskPanes;
            Globals.ThisAddIn = this;
        }

        public Outlook.Application Application { get; }

        public CustomTaskPaneCollection CustomTaskPanes { get; }

        /// <summary>
        /// Set first in shutdown, before anything is disposed.
        /// </summary>
        public bool HasShutdownStarted { get; private set; }

        public IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return _ribbon = new OutlookRibbon();
        }

        public void ThisAddIn_Startup(object sender, EventArgs e)
        {
            _addIn = new OutlookAddIn(Application, CustomTaskPanes);
        }

        public void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            HasShutdownStarted = true;
            _ribbon?.Dispose();
            CustomTaskPanes.SetIsDisposed(true);
            _addIn?.Dispose();
        }
    }

    internal static class Globals
    {
        public static ThisAddIn ThisAddIn { get; set; }
    }
}
