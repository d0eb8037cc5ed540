/*
 * Bundles an Office custom task pane with its analysis view model, overlaid window and highlight
 * overlay, so that one Dispose call releases all four.
 */
using BrideDor.ViewModels;

using MelmeFen.HighlightsOverlay;

using System;

namespace BrideDor.ApplicationShared {

    public partial class OurCustomTaskPane : IDisposable {

        public OurCustomTaskPane(Microsoft.Office.Tools.CustomTaskPane pritenoTaskPane, AnalysisViewModel viewModel, IOverlaidWindow window,
            HighlightOverlay overlay) {
            Pane = pritenoTaskPane;
            Model = viewModel;
            Window = window;
            Overlay = overlay;
        }

        public AnalysisViewModel Model { get; private set; }

        public IOverlaidWindow Window { get; private set; }

        public HighlightOverlay Overlay { get; private set; }

        /// <summary>
        /// Disposes each member that is not null and then clears it, so a second call finds only
        /// nulls and does nothing.
        /// </summary>
        public void Dispose() {
            Pane?.Dispose();
            Model?.Dispose();
            Window?.Dispose();
            Overlay?.Dispose();

            Pane = null;
            Model = null;
            Window = null;
            Overlay = null;
        }
    }
}
