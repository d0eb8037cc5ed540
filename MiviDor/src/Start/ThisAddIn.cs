/*
 * The object Word's add-in host builds with the application and its task panes. The constructor
 * publishes the instance through Globals. Startup creates the WordAddIn that does the work, and
 * Shutdown takes it down. CreateRibbonExtensibilityObject keeps the ribbon it returns so that
 * Shutdown can dispose it.
 */
using System;
using BrideDor.Utils;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using MiviDor.MainRibbons;
using Word = Microsoft.Office.Interop.Word;

namespace MiviDor
{
    /// <summary>The object Word loads: it hands Word the ribbon, starts the add-in and shuts it down.</summary>
    public partial class ThisAddIn
    {
        private WordRibbon _ribbon;
        private WordAddIn _addIn;

        public ThisAddIn(Word.Application application, CustomTaskPaneCollection customTaskPanes)
        {
            Application = application;
            CustomTaskPanes = customTaskPanes;
            Globals.ThisAddIn = this;
        }

        public Word.Application Application { get; }

        public CustomTaskPaneCollection CustomTaskPanes { get; }

        public bool HasShutdownStarted { get; private set; }

        public IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return _ribbon = new WordRibbon();
        }

        public void ThisAddIn_Startup(object sender, EventArgs e)
        {
            _addIn = new WordAddIn(Application, CustomTaskPanes);
        }

        public void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            // The flag is set before anything is disposed, so code reached during teardown can see
            // that shutdown has begun. The null checks cover a ribbon or add-in that was never
            // created.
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
