/*
 * Keeps one Office custom task pane per key, bundling each with its analysis view model, overlaid
 * window and highlight overlay in an OurCustomTaskPane. AddAnalysisTaskPane builds a WinForms
 * UserControl that hosts a WPF TaskPaneControl through an ElementHost, adds it to the shared
 * CustomTaskPaneCollection and sizes it from the saved width times the DPI scale. Resizing starts
 * a one-second timer that writes the width, divided by the DPI scale, to settings and stops itself
 * once a tick sees no change. Lookups by key fall back to matching the document's active window,
 * then re-key the entry so later calls find it directly. Removal takes the pane out of both the
 * collection and the dictionary, then disposes everything the entry holds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Microsoft.Office.Tools;
using BrideDor.ApplicationShared;
using BrideDor.Views;
using ManagedOffice;
using PRITENOUtils.Settings;
using MelmeFen.HighlightsOverlay;
using MelmeFen.Dpi;
using BrideDor.ViewModels;
using BrideDor.Views.TaskPaneControls;
using BrideDor.Resources;

namespace BrideDor.ApplicationShared
{
    public class TaskPaneManager<TTaskPaneKey>
    {
        /// <summary>
        /// Walks the collection from the end so that removing a pane does not shift the indices
        /// still to be visited. A pane whose Window is null is removed, and exceptions from reading
        /// or removing a pane are swallowed so the sweep reaches every entry.
        /// </summary>
        public void RemoveOrphanedTaskPanes(List<TTaskPaneKey> docs = null)
        {
            for (var i = CustomTaskPanes.Count; i > 0; i--)
            {
                var tp = CustomTaskPanes[i - 1];
                try
                {
                    if (tp != null && tp.Window == null)
                    {
                        try
                        {
                            // Don't get an exception for removing this custom pane
                            CustomTaskPanes.Remove(tp);
                        }
                        catch { }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Iterates a ToArray snapshot because RemoveTaskPane deletes from _docPanes inside the
        /// loop, and changing a Dictionary while enumerating it directly would throw. A null list
        /// removes nothing, while an empty list removes every tracked pane.
        /// </summary>
        public void RemoveTaskPanesWithoutDocument(List<TTaskPaneKey> docs)
        {
            if (docs != null)
            {
                foreach(var kv in _docPanes.ToArray())
                {
                    if (!docs.Contains(kv.Key))
                    {
                        RemoveTaskPane(kv.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when the entry's Pane is non-null. The pane leaves the collection and the
        /// dictionary before Dispose releases the pane, model, window and overlay.
        /// </summary>
        public void RemoveTaskPane(TTaskPaneKey context)
        {
            OurCustomTaskPane p;
            if (_docPanes.TryGetValue(context, out p))
            {
                if (p.Pane != null)
                {
                    CustomTaskPanes?.Remove(p.Pane);
                    _docPanes.Remove(context);
                    p.Dispose();
                }
            }
        }

        public event TaskPaneEventHandler TaskPaneVisibilityChanged;

        private readonly Color _elemBackColor = Color.FromArgb(230, 230, 230);
        /// <summary>
        /// Minimum width in unscaled units, applied to the saved width before DPI scaling.
        /// </summary>
        private int _tpMinWidth = 250;
        private object _tmrTaskPaneSzLk = new object();
        /// <summary>
        /// The Old and New scale factors hold the DPI scale at the last save and the current scale;
        /// the resize timer saves whenever they differ.
        /// </summary>
        private double _tmrTaskPaneScaleFactorOld = 1;
        private double _tmrTaskPaneScaleFactorNew = 1;

        /// <summary>
        /// Assigning through the indexer in AddAnalysisTaskPane replaces any entry already stored
        /// under the same key.
        /// </summary>
        private readonly Dictionary<TTaskPaneKey, OurCustomTaskPane> _docPanes = new Dictionary<TTaskPaneKey, OurCustomTaskPane>();

        public CustomTaskPane AddAnalysisTaskPane(AnalysisViewModel viewModel, TTaskPaneKey context, IOverlaidWindow window, ManagedObject taskPaneParent)
        {

            var pritenoTaskPane = CreateCustomTaskPane(viewModel, AppStrings.ThisAddIn_HasTaskAnalysisPane_Corrector, taskPaneParent);

            _docPanes[context] = new OurCustomTaskPane(pritenoTaskPane, viewModel, window, new HighlightOverlay(window, viewModel.TagCache, context.ToString(), viewModel.Interactions));

            // The event is raised only while this pane's window is active, so visibility changes
            // on inactive windows are not reported.
            pritenoTaskPane.VisibleChanged += (sender, e) =>
            {
                if (window.Window?.Active ?? false)
                {
                    TaskPaneVisibilityChanged?.Invoke(this, new TaskPaneVisibilityChangedEventArgs() { Model = viewModel, IsVisible = pritenoTaskPane.Visible });
                }
            };

            return pritenoTaskPane;
        }

        /// <summary>
        /// The collection is used for every add, remove and window-matched hide.
        /// </summary>
        public TaskPaneManager(CustomTaskPaneCollection customTaskPanes, Func<bool> isFullPageOpen)
        {
            CustomTaskPanes = customTaskPanes;
            _isFullPageOpen = isFullPageOpen;
        }

        private CustomTaskPane CreateCustomTaskPane(AnalysisViewModel viewModel, string title, ManagedObject taskPaneParent)
        {
            var c = new UserControl();
            var host = new System.Windows.Forms.Integration.ElementHost
            {
                Dock = DockStyle.Fill
            };

            host.BackColor = _elemBackColor;

            var tpc = new TaskPaneControl
            {
                DataContext = viewModel
            };
            host.Child = tpc;
            c.Controls.Add(host);

            var tp = CustomTaskPanes.Add(c, title, taskPaneParent?.GetRawManagedObject());

            // Worked example: a saved width of 200 is raised to the minimum of 250, and at a scale
            // of 1.5 the pane is set to 375. Both scale fields are set to the current scale, so
            // the timer does not save just because of scaling.
            var settings = SettingsProvider.LoadSettings();
            _tmrTaskPaneSzValueNew = settings.TaskPaneWordWidth;
            _tmrTaskPaneScaleFactorOld = _tmrTaskPaneScaleFactorNew = DpiContext.Singleton().GetDpiScaleForControl(c);
            

            var intialWidth = Math.Max(_tmrTaskPaneSzValueNew, _tpMinWidth);
            tp.Width = (int)(DpiContext.Singleton().GetDpiScaleForControl(c) * intialWidth);          
            
            // The handler is attached after Width is set, so the initial assignment above does not
            // reach it.
            c.SizeChanged += TaskPane_SizeChanged;

            return tp;
        }

        #region update task pane width with resizing
   
        private int _tmrTaskPaneSzValueOld = 0;
        private int _tmrTaskPaneSzValueNew = 0;
        private Timer _tmrTaskPaneSz = null;
        private readonly Func<bool> _isFullPageOpen;
        private CustomTaskPaneCollection CustomTaskPanes;

        private void TaskPane_SizeChanged(object sender, EventArgs e)
        {
            var uc = sender as UserControl;
            if (uc == null) return;

            // This is a physical-pixel width; the timer tick divides it by the scale before
            // saving.
            _tmrTaskPaneSzValueNew = uc.Width + 15; //uc.Width isn't right for some reason

            bool firstTime = false;
            // The lock ensures only one caller creates the timer and wires its Tick handler.
            // Resizes while the timer runs only update _tmrTaskPaneSzValueNew, and the next tick
            // picks that value up.
            lock (_tmrTaskPaneSzLk)
            {
                firstTime = _tmrTaskPaneSz == null;
                if (firstTime)
                {
                    _tmrTaskPaneSz = new Timer();
                }
            }
            if (firstTime)
            {
                _tmrTaskPaneSz.Tick += (x, y) =>
                {
                    // Each tick saves if the width or the scale changed since the last save. A
                    // tick with no change stops and discards the timer, so saving ends one second
                    // after the last resize, and the next resize creates a fresh timer.
                    if (_tmrTaskPaneSzValueNew != _tmrTaskPaneSzValueOld || _tmrTaskPaneScaleFactorNew != _tmrTaskPaneScaleFactorOld)
                    {
                        var settings = SettingsProvider.LoadSettings();

                        // Example: 400 pixels at scale 1.25 saves 320. A non-positive scale is
                        // treated as 1, which avoids dividing by zero or by a negative value.
                        var newWidth = (int)(_tmrTaskPaneSzValueNew / (_tmrTaskPaneScaleFactorNew <= 0 ? 1 : _tmrTaskPaneScaleFactorNew));

                        settings.TaskPaneWordWidth = newWidth;
                        _tmrTaskPaneSzValueOld = _tmrTaskPaneSzValueNew;

                        settings.TaskPaneWordWidthScaleFactor = _tmrTaskPaneScaleFactorNew;
                        _tmrTaskPaneScaleFactorOld = _tmrTaskPaneScaleFactorNew;

                        SettingsProvider.SaveSettings(settings);
                    }
                    else
                    {
                        lock (_tmrTaskPaneSzLk)
                        {
                            _tmrTaskPaneSz.Stop();
                            _tmrTaskPaneSz = null;
                        }
                    }
                };
                _tmrTaskPaneSz.Interval = 1000;
                _tmrTaskPaneSz.Start();
            }
        }
        #endregion

        /// <summary>
        /// Uses GetTaskAnalysisPane, so a call can also re-key a pane found through the active
        /// window.
        /// </summary>
        public bool HasTaskAnalysisPane(TTaskPaneKey key, ManagedDocument doc)
        {
            var p = GetTaskAnalysisPane(key,doc);
            return p != null;
        }

        public OurCustomTaskPane GetTaskAnalysisPane(TTaskPaneKey taskPaneKey, ManagedDocument doc)
        {           
            OurCustomTaskPane p;
            if (_docPanes.TryGetValue(taskPaneKey, out p))
            {
                try
                {
                    // An entry counts only if its first child control is an ElementHost holding a
                    // TaskPaneControl and its title matches the one used when the pane was
                    // created. If these checks fail, the method reaches the final null return and
                    // the entry stays. Any exception while reading the pane also yields null.
                    if (p.Pane.Control != null && p?.Pane.Control.Controls.Count > 0
                        && p.Pane.Control.Controls[0] is System.Windows.Forms.Integration.ElementHost
                        && (p.Pane.Control.Controls[0] as System.Windows.Forms.Integration.ElementHost).Child is TaskPaneControl
                        && p.Pane.Title == AppStrings.ThisAddIn_HasTaskAnalysisPane_Corrector)
                    {
                        return p;
                    }
                }
                catch
                {
                    return null;
                }
            }
            else
            {
                //Re-key a still valid pane to its window reference, so taskPaneKey doesn't have to be the document. Makes dealing with documents simpler, as the pane and its overlay can work over a different content control, or Word section rather than assuming the document is the same as the key... but first check that never the less it is the document we are dealing with. Needed where a Word document is obtained from a Word object like a range, a topic, etc. 
                foreach (var kv in _docPanes)
                {
                    using (var activeWindow = doc.ActiveWindow)
                    {
                        if (activeWindow != null)
                        {
                            // Windows are matched by reference equality of their ManagedObject.
                            // The method returns right after changing the dictionary, so the
                            // altered collection is never enumerated again.
                            if (kv.Value.Window?.Window?.ManagedObject == activeWindow.ManagedObject)
                            {
                                _docPanes.Remove(kv.Key);
                                _docPanes[taskPaneKey] = kv.Value;
                                return kv.Value;
                            }                       
                        }
                    }
                }
            }
            
            return null;
        }

        /// <summary>
        /// Swaps in a new TaskPaneControl bound to the given view model instead of changing the
        /// existing control's DataContext, and focus applies only to that new control. The pane is
        /// made visible even when its control is not the expected host.
        /// </summary>
        public void ShowAnalysisTaskPane(CustomTaskPane customTaskPane, AnalysisViewModel viewModel, bool focus = true)
        {
            if (customTaskPane.Control != null && customTaskPane.Control.Controls.Count > 0 && customTaskPane.Control.Controls[0] is System.Windows.Forms.Integration.ElementHost
                && (customTaskPane.Control.Controls[0] as System.Windows.Forms.Integration.ElementHost).Child is TaskPaneControl)
            {
                var tpc = new TaskPaneControl
                {
                    DataContext = viewModel
                };
                var host = customTaskPane.Control.Controls[0] as System.Windows.Forms.Integration.ElementHost;
                host.Child = tpc;

                if (focus)
                {
                    tpc.Focus();
                }
            }

            customTaskPane.Visible = true;
        }

        /// <summary>
        /// Does nothing if no pane is found or the pane is already visible, so a visible pane keeps
        /// its current control and model.
        /// </summary>
        public void ShowAnalysisTaskPane(AnalysisViewModel viewModel, TTaskPaneKey key, ManagedDocument doc, bool focus = true)
        {
            var ourCustomTaskPane = GetTaskAnalysisPane(key, doc);
            if (ourCustomTaskPane != null && !ourCustomTaskPane.Pane.Visible)
            {
                ShowAnalysisTaskPane(ourCustomTaskPane.Pane, viewModel,focus);
            }                       
        }

        public void HideTaskPane(TTaskPaneKey key, ManagedDocument doc)
        {                  
            OurCustomTaskPane p;
            if (_docPanes.TryGetValue(key, out p))
            {
                if (p.Pane != null)
                {
                    if (p.Pane.Visible)
                        p.Pane.Visible = false;
                }
            }
            else
            {
                // When the key is untracked, hides every pane in the whole collection that is
                // attached to the document's active window, whether or not _docPanes holds it.
                foreach (var tp in CustomTaskPanes)
                {
                    using (var activeWindow = doc.ActiveWindow)
                    {
                        if (activeWindow != null && tp.Window == activeWindow.ManagedObject && tp.Visible)
                        {
                            tp.Visible = false;
                        }
                    }                    
                }
            }
        }

        /// <summary>
        /// Moves the entry to the new key and replaces any entry already stored there. If the old
        /// key is not present, nothing happens.
        /// </summary>
        public void ChangeTaskPaneKey(TTaskPaneKey preSaveTaskPaneKey, TTaskPaneKey afterSaveTaskPaneKey)
        {
            OurCustomTaskPane p;
            if (_docPanes.TryGetValue(preSaveTaskPaneKey, out p)) {
                _docPanes.Remove(preSaveTaskPaneKey);
                _docPanes[afterSaveTaskPaneKey] = p;
            }            
        }

        public OurCustomTaskPane[] GetTaskPanes()
        {
            // Returns a snapshot array, so later adds or removals do not change it.
            return _docPanes.Select(x => x.Value).ToArray();
        }
        public HighlightOverlay HighlightsOverlayByDocument(TTaskPaneKey key, ManagedDocument activeDoc)
        {
            // Returns null when no matching pane is found; the lookup may also re-key the entry.
            return GetTaskAnalysisPane(key, activeDoc)?.Overlay;                                    
        }
    }

    /// <summary>
    /// Owns a pane together with its model, window and overlay. Dispose releases all four and sets
    /// them to null, so a second Dispose finds only nulls and does nothing.
    /// </summary>
    public class OurCustomTaskPane : IDisposable
    {
        public OurCustomTaskPane(Microsoft.Office.Tools.CustomTaskPane pritenoTaskPane, AnalysisViewModel viewModel, IOverlaidWindow window, HighlightOverlay overlay)
        {
            Pane = pritenoTaskPane;
            Model = viewModel;
            Window = window;
            Overlay = overlay;
        }

        public Microsoft.Office.Tools.CustomTaskPane Pane { get; private set; }
        public AnalysisViewModel Model { get; set; }
        public IOverlaidWindow Window { get; private set; }
        public HighlightOverlay Overlay { get; private set; }

        public void Dispose()
        {          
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

    /// <summary>
    /// Payload of TaskPaneVisibilityChanged; IsVisible is the pane's Visible value at the moment
    /// the event is raised.
    /// </summary>
    public class TaskPaneVisibilityChangedEventArgs
    {
        public AnalysisViewModel Model { get; set; }
        public bool IsVisible { get; set; }
    }
}
