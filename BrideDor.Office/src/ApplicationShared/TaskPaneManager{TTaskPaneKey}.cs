using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools;
using BrideDor.ViewModels;
using BrideDor.Views.TaskPaneControls;
using MelmeFen.HighlightsOverlay;
using strings = BrideDor.Resources.AppStrings;

namespace BrideDor.ApplicationShared
{
    /// <summary>
    /// Handles interactions with task pane division.
    /// </summary>
    /// <typeparam name="TTaskPaneKey">Type used as key to identify task pane associated to a drawing/worksheet/document.</typeparam>
    public partial class TaskPaneManager<TTaskPaneKey> : IDisposable
    {
        private readonly Func<bool> _isFullPageOpen;
        private readonly Color _elemBackColor = Color.FromArgb(230, 230, 230);
        private readonly int _tpMinWidth = 250;
        private readonly ITaskPaneSettings _taskPaneSettings;
        private readonly MelmeFen.Utils.Debouncer _taskPaneSizeChangeDebouncer = new MelmeFen.Utils.Debouncer();
        private int _lastTaskPaneWidth;
        private readonly Dictionary<TTaskPaneKey, OurCustomTaskPane> _docPanes = new Dictionary<TTaskPaneKey, OurCustomTaskPane>();

        public TaskPaneManager(CustomTaskPaneCollection customTaskPanes, Func<bool> isFullPageOpen, ITaskPaneSettings taskPaneSettings)
        {
            this.CustomTaskPanes = customTaskPanes;
            this._isFullPageOpen = isFullPageOpen;
            this._taskPaneSettings = taskPaneSettings ?? throw new ArgumentNullException(nameof(taskPaneSettings));
        }

        /// <summary>
        /// This method goes through all the custom task panes and removes ones whose pane has a null window
        /// that means that they are visible: true, but don't have a bound window so they are useless and
        /// only creating shame and guilt.
        /// This happens when you run a workbook in Excel then delete it after analysis.
        /// </summary>
        /// <remarks>CustomTaskPanes.WindowActivate handler was <b>not</b> passing the disposed Window object so I couldn't match on CustomTaskPane.Window.</remarks>
        public void RemoveOrphanedTaskPanes()
        {
            for (var i = this.CustomTaskPanes.Count; i > 0; i--)
            {
                var pane = this.CustomTaskPanes[i - 1];
                try
                {
                    if (pane != null && pane.Window == null)
                    {
                        try
                        {
                            this.CustomTaskPanes.Remove(pane);
                        }
                        catch { }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Closes task pane and removes it from the list.
        /// </summary>
        /// <param name="context">The worksheet/drawing/document associated with the task pane.</param>
        public void RemoveTaskPane(TTaskPaneKey context)
        {
            if (_docPanes.TryGetValue(context, out var tp) && tp.Pane != null)
            {
                /**
                 * This will still raise the "VisibilityChanged" event!
                 */
                this.CustomTaskPanes?.Remove(tp.Pane);
                _docPanes.Remove(context);
                tp.Dispose();
            }
        }
        /// <summary>
        /// Remove all task panes that didn't come from the provided list of active keys.
        /// </summary>
        /// <param name="docs"></param>
        public void RemoveTaskPanesWithoutDocument(List<TTaskPaneKey> docs)
        {
            if (docs != null)
            {
                foreach (var item in _docPanes.ToArray())
                {
                    if (!docs.Contains(item.Key))
                    {
                        RemoveTaskPane(item.Key);
                    }
                }
            }
        }
        public event TaskPaneEventHandler TaskPaneVisibilityChanged;
        /// <summary>
        /// Instantiates new Task Pane, sets its width based on user settings and attaches SizeChanged event handler which
        /// saves new width to the settings.
        /// The new Task Pane is NOT visible after the call - make the control visible by calling <b>Pane.Visible</b>.
        /// </summary>
        /// <param name="viewModel">View model which will be bound to the new task pane's child control: <see cref="TaskPaneControl"/> made from <see cref="TaskPaneRoot"/>.</param>
        /// <param name="context">Key used to identify the task pane instance.</param>
        /// <param name="window">The window that the pane will be attached to.</param>
        /// <param name="taskPaneParent">Parent point to the window or document.</param>
        /// <returns>New <see cref="CustomTaskPane"/> instance.</returns>
        public CustomTaskPane AddAnalysisTaskPane(AnalysisViewModel viewModel, TTaskPaneKey context, IOverlaidWindow window, ManagedOffice.ManagedObject taskPaneParent)
        {
            var pritenoTaskPane = CreateCustomTaskPane(viewModel, strings.ThisAddIn_HasTaskAnalysisPane_Corrector, taskPaneParent);
            _docPanes[context] = new OurCustomTaskPane(pritenoTaskPane, viewModel, window, new HighlightOverlay(window, viewModel.TagCache, context.ToString(), viewModel.Interactions));
            pritenoTaskPane.VisibleChanged += (sender, e) =>
            {
                try
                {
                    if (Experiments.UseNewUI)
                    {
                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new Messages.TaskPaneVisibleChangedMessage() { IsVisible = pritenoTaskPane.Visible });
                    }
                    //Don't raise the event if the pane has no window
                    if (pritenoTaskPane.Window == null) return;
                    TaskPaneVisibilityChanged?.Invoke(this, new TaskPaneVisibilityChangedEventArgs()
                    {
                        Model = viewModel,
                        IsVisible = pritenoTaskPane.Visible
                    });
                }
                catch (Exception ex) { PRITENOOfficeMonitor.GlobalExceptionHandler.LogError(ex, null, null); }
            };
            return pritenoTaskPane;
        }

        private CustomTaskPane CreateCustomTaskPane(AnalysisViewModel viewModel, string title, ManagedOffice.ManagedObject taskPaneParent)
        {
            var result = new TaskPaneRoot();
            var pane = this.CustomTaskPanes.Add(result, title, taskPaneParent?.GetRawManagedObject());
            result.Owner = pane;

            var userSettings = PRITENOUtils.Settings.SettingsProvider.LoadSettings();
            var newWidth = Math.Max(_taskPaneSettings.GetTaskPaneWidth(userSettings), _tpMinWidth);
            pane.Width = newWidth;
            _lastTaskPaneWidth = pane.Width;

            result.SizeChanged += TaskPane_SizeChanged;
            return pane;
        }

        private void TaskPane_SizeChanged(object sender, EventArgs e)
        {
            if (!(sender is TaskPaneRoot tp)) return;
            _taskPaneSizeChangeDebouncer.Debounce(1000, _ =>
            {
                try
                {
                    if (tp.IsDisposed) return;
                    tp.BeginInvoke(new Action(() =>
                    {
                        int newWidth;
                        try
                        {
                            var pos = tp.Owner.DockPosition;
                            if (pos == MsoCTPDockPosition.msoCTPDockPositionLeft || pos == MsoCTPDockPosition.msoCTPDockPositionRight)
                            {
                                newWidth = tp.Owner.Width;
                            }
                            else
                            {
                                return;
                            }
                        }
                        catch
                        {
                            //Broken pipe is more common in VSTO then you'd think
                            return;
                        }
                        if (newWidth != this._lastTaskPaneWidth)
                        {
                            var userSettings = PRITENOUtils.Settings.SettingsProvider.LoadSettings();
                            _taskPaneSettings.SetTaskPaneWidth(userSettings, newWidth);
                            _lastTaskPaneWidth = newWidth;
                            PRITENOUtils.Settings.SettingsProvider.SaveSettings(userSettings);
                        }
                    }));
                }
                catch { }
            });

        }
        /// <summary>
        /// Checks whether <see cref="CustomTaskPane"/> with analysis exists.
        /// </summary>
        /// <param name="key">Type is serving as a key to identify the task pane.</param>
        /// <returns>True if custom task pane exists otherwise false.</returns>
        /// <seealso cref="GetTaskAnalysisPane(TTaskPaneKey)"/>
        public bool HasTaskAnalysisPane(TTaskPaneKey key)
        {
            return GetTaskAnalysisPane(key) != null;
        }
        public OurCustomTaskPane GetTaskAnalysisPane(TTaskPaneKey taskPaneKey)
        {
            if (_docPanes.TryGetValue(taskPaneKey, out var tp)) //Task pane exists for specified document
            {
                try
                { //First ensure the UI hasn't been destroyed!
                    if (tp.Pane.Control != null && tp.Pane.Title == strings.ThisAddIn_HasTaskAnalysisPane_Corrector)
                    {
                        return tp;
                    }
                }
                catch { return null; }
            }
            return null;
        }

        /// <summary>
        /// Fills the task pane with its control if it has none yet and makes it visible.
        /// </summary>
        /// <param name="customTaskPane">The visual pane being added.</param>
        /// <param name="viewModel">View model which will be bound to the new task pane's child control: <see cref="TaskPaneControl"/> made from <see cref="TaskPaneRoot"/>.</param>
        /// <param name="focus"></param>
        public void ShowAnalysisTaskPane(CustomTaskPane customTaskPane, AnalysisViewModel viewModel, bool focus = true)
        {
            if (customTaskPane.Control != null && !customTaskPane.Control.HasChildren)
            {
                var host = new ElementHost
                {
                    Dock = DockStyle.Fill
                };
                host.BackColor = this._elemBackColor; //Gray BG helps to emphasize white UI BG
                var uc = new TaskPaneControl(viewModel);
                host.Child = uc;
                customTaskPane.Control.Controls.Add(host);
                if (focus)
                    uc.Focus(); //For some reason this is necessary to get the enabling/disabling of infobar buttons working for closing the correct tab...
            }
            customTaskPane.Visible = true;
        }

        /// <summary>
        /// Shows the Task Pane registered for the supplied key, filling its control from <see cref="BrideDor.Views.TaskPaneControls.TaskPaneControl"/> if needed,
        /// when it exists and is not visible.
        /// </summary>
        /// <param name="viewModel">View model bound to the task pane control if it has to be created.</param>
        /// <param name="key">The context to key on as worksheet, drawing, or document.</param>
        /// <param name="focus"></param>
        public void ShowAnalysisTaskPane(AnalysisViewModel viewModel, TTaskPaneKey key, bool focus = true)
        {
            var tp = GetTaskAnalysisPane(key);
            if (tp != null && !tp.Pane.Visible)
            {
                ShowAnalysisTaskPane(tp.Pane, viewModel, focus);
            }
        }

        /// <summary>
        /// If pane with supplied key is not null and it is visible, it hides it.
        /// <para>
        ///     Without a registered pane, every visible task pane bound to the document's active window is hidden.
        /// </para>
        /// </summary>
        /// <param name="key">Key identifying the task pane.</param>
        /// <param name="doc"></param>
        public void HideTaskPane(TTaskPaneKey key, ManagedOffice.ManagedDocument doc)
        {
            if (_docPanes.TryGetValue(key, out var tp))
            {
                if (tp.Pane != null && tp.Pane.Visible)
                {
                    tp.Pane.Visible = false;
                }
            }
            else
            { //Hide them all!
                foreach (CustomTaskPane tskPane in this.CustomTaskPanes)
                {
                    using (var win = doc.ActiveWindow)
                    {
                        if (win != null && tskPane.Window == win.ManagedObject && tskPane.Visible)
                        {
                            tskPane.Visible = false;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns an array of all existing <see cref="OurCustomTaskPane"/>.
        /// </summary>
        /// <returns><see cref="OurCustomTaskPane"/>[]</returns>
        public OurCustomTaskPane[] GetTaskPanes() => new List<TTaskPaneKey>(this._docPanes.Keys).ConvertAll(x => this._docPanes[x]).ToArray();
        /// <summary>
        /// Returns <see cref="HighlightOverlay"/> for a specified task pane based on document.
        /// </summary>
        /// <param name="key">Context to key off doc, wksheet, or drawing</param>
        /// <returns><see cref="HighlightOverlay"/> for specified Task Pane.</returns>
        public HighlightOverlay HighlightsOverlayByDocument(TTaskPaneKey key) => GetTaskAnalysisPane(key)?.Overlay;

        public void Dispose()
        {
            _taskPaneSizeChangeDebouncer.Dispose();
        }
    }
}
