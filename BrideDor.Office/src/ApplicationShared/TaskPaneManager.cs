/*
 * Creates, shows, hides and removes Office custom task panes that host a WPF analysis control, and
 * remembers the pane width. CreateTaskPane adds an empty TaskPaneRoot at the stored width,
 * ShowTaskPane fills it on first display, and AddTaskPane wraps it with a new highlight overlay
 * and tracks it until RemoveTaskPane tears it down. Resizes from every pane feed one debouncer
 * that saves a changed docked width, and visibility changes are forwarded through
 * TaskPaneVisibilityChanged.
 */
using BrideDor.Resources;
using BrideDor.Utils;
using BrideDor.ViewModels;
using BrideDor.Views.TaskPaneControls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using ManagedOffice;
using PRITENOOfficeMonitor;
using PRITENOUtils.Settings;
using MelmeFen.HighlightsOverlay;
using MelmeFen.Utils;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;

namespace BrideDor.ApplicationShared {

    public class TaskPaneManager : IDisposable {

        private readonly Color _elemBackColor = Color.FromArgb(230, 230, 230);
        /// <summary>
        /// Floor for the restored width: a stored 180 opens at 250, while a stored 400 stays 400.
        /// </summary>
        private readonly int _tpMinWidth = 250;
        /// <summary>
        /// One debouncer serves the resize events of every pane this manager creates.
        /// </summary>
        private readonly Debouncer _taskPaneSizeChangeDebouncer = new Debouncer();

        private readonly CustomTaskPaneCollection CustomTaskPanes;
        private readonly List<OurCustomTaskPane> _docPanes = new List<OurCustomTaskPane>();
        private readonly ITaskPaneSettings _taskPaneSettings;
        /// <summary>
        /// Width last loaded or saved, shared by all panes and used to skip saving an unchanged
        /// width.
        /// </summary>
        private int _lastTaskPaneWidth;

        public TaskPaneManager(CustomTaskPaneCollection customTaskPanes, ITaskPaneSettings taskPaneSettings) {
            CustomTaskPanes = customTaskPanes;
            _taskPaneSettings = taskPaneSettings ?? throw new ArgumentNullException(nameof(taskPaneSettings));
        }

        [LogAndIgnoreException]
        public void RemoveTaskPane(OurCustomTaskPane item) {
            // Items this manager never added are ignored and are not disposed.
            if (_docPanes.Contains(item)) {
                // The using block disposes the wrapper, and with it the pane, model, window and
                // overlay, on every path out of the block.
                using (item) {
                    if (item.Pane != null) {
                        if (CustomTaskPanes.GetIsDisposed()) {
                            // Skip CustomTaskPanes.Remove(item.Pane) if CustomTaskPanes is disposed
                        } else {
                            try {
                                // The WPF control inside the first ElementHost is disposed before
                                // its WinForms container, and both before the pane leaves the
                                // Office collection.
                                if (item.Pane.Control.Controls.OfType<ElementHost>().FirstOrDefault()?.Child is TaskPaneControl tpc) {
                                    tpc.Dispose();
                                }
                                item.Pane.Control.Dispose();
                                CustomTaskPanes.Remove(item.Pane);
                            } catch (Exception e) {
                                GlobalExceptionHandler.LogError(e);
                            }
                        }

                        _docPanes.Remove(item);
                    }
                }
            }
        }

        public event TaskPaneEventHandler TaskPaneVisibilityChanged;

        /// <summary>
        /// Adds a new custom task pane for the given document, as well as a highlights overlay
        /// </summary>
        public OurCustomTaskPane AddTaskPane(Microsoft.Office.Tools.CustomTaskPane pritenoTaskPane,
            AnalysisViewModel viewModel,
            IOverlaidWindow window) {

            // The overlay draws on the given window from the view model's tag cache and
            // interactions, and from here on the wrapper owns it.
            var customPane = new OurCustomTaskPane(pritenoTaskPane, viewModel, window,
                new HighlightOverlay(window, viewModel.TagCache, viewModel.Interactions));

            _docPanes.Add(customPane);

            // The handler captures the pane and the view model and is not detached anywhere in
            // this class.
            pritenoTaskPane.VisibleChanged += (sender, e) => {
                try {
                    // A pane without a window raises no event.
                    if (pritenoTaskPane.Window == null) {
                        return;
                    }

                    var visible = pritenoTaskPane.Visible;
                    var gridView = pritenoTaskPane?.Control?.Controls?.OfType<ElementHost>().FirstOrDefault()?.Child;
                    if (gridView != null) {
                        // Mirrors the pane's visibility onto the hosted WPF element, collapsing it
                        // when hidden.
                        gridView.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                    }

                    TaskPaneVisibilityChanged?.Invoke(this, new TaskPaneVisibilityChangedEventArgs {
                        Model = viewModel,
                        IsVisible = visible,
                    });
                } catch (Exception ex) {
                    // Exceptions thrown by subscribers are logged here and do not reach Office.
                    GlobalExceptionHandler.LogError(ex);
                }
            };

            return customPane;
        }

        public Microsoft.Office.Tools.CustomTaskPane CreateTaskPane(ManagedObject taskPaneParent) {
            var taskPaneRoot = new TaskPaneRoot();
            Microsoft.Office.Tools.CustomTaskPane taskPane;

            try {
                // A null parent passes null as the window argument; if Add throws, the unused root
                // control is disposed and the exception rethrown.
                taskPane = CustomTaskPanes.Add(taskPaneRoot, AppStrings.ThisAddIn_HasTaskAnalysisPane_Corrector, taskPaneParent?.InnerObject);
            } catch {
                taskPaneRoot.Dispose();

                throw;
            }

            // The resize handler reads the dock position and width through Owner, so Owner must be
            // set before SizeChanged is wired.
            taskPaneRoot.Owner = taskPane;
            var settings = SettingsProvider.LoadSettings();
            taskPane.Width = Math.Max(_taskPaneSettings.GetTaskPaneWidth(settings), _tpMinWidth);
            // Seeding the last width means a resize that ends at this same width writes nothing.
            _lastTaskPaneWidth = taskPane.Width;

            taskPaneRoot.SizeChanged += TaskPane_SizeChanged;

            return taskPane;
        }

        private void TaskPane_SizeChanged(object sender, EventArgs e) {
            if (!(sender is TaskPaneRoot tp)) {
                return;
            }

            // A burst of size changes yields a single callback after the debouncer's 1000 delay.
            _taskPaneSizeChangeDebouncer.Debounce(1000, _ => {
                try {
                    // Debounce is not cancelable, so we just check if the control was disposed
                    if (tp.IsDisposed) {
                        return;
                    }

                    // BeginInvoke posts the work to the thread that owns the pane's handle.
                    tp.BeginInvoke(new Action(() => {
                        // If the pane is not docked and we continue, a timing exception will be thrown here
                        // as the size change was executed but the pane was no longer docked
                        int size;
                        try {
                            var position = tp.Owner.DockPosition;
                            // Only widths of panes docked left or right are kept; top, bottom and
                            // floating positions are ignored.
                            if (position == MsoCTPDockPosition.msoCTPDockPositionLeft || position == MsoCTPDockPosition.msoCTPDockPositionRight) {
                                size = tp.Owner.Width;
                            } else {
                                return;
                            }
                        } catch {
                            return;
                        }

                        // Example: with a last width of 300, a docked width of 320 is saved and
                        // becomes the last width, and a following 320 is skipped.
                        if (size != _lastTaskPaneWidth) {
                            var settings = SettingsProvider.LoadSettings();
                            _taskPaneSettings.SetTaskPaneWidth(settings, size);
                            _lastTaskPaneWidth = size;
                            SettingsProvider.SaveSettings(settings);
                        }
                    }));
                } catch { }
            }, null);
        }

        public void ShowTaskPane(Microsoft.Office.Tools.CustomTaskPane customTaskPane, AnalysisViewModel viewModel, bool focus = true) {
            // The WPF content is built only on the first show, when the container has no children;
            // later calls only make the pane visible, and focus applies only to that first build.
            if (customTaskPane.Control != null) {
                if (!customTaskPane.Control.HasChildren) {
                    var host = new ElementHost { Dock = DockStyle.Fill };
                    host.BackColor = _elemBackColor;
                    var control = new TaskPaneControl(viewModel);
                    host.Child = control;
                    customTaskPane.Control.Controls.Add(host);
                    if (focus) {
                        control.Focus();
                    }
                }
            }

            customTaskPane.Visible = true;
        }

        [LogAndIgnoreException]
        public void HideTaskPane(Microsoft.Office.Tools.CustomTaskPane taskPane) {
            // Nothing is done for a null pane or once the Office collection is disposed.
            if (taskPane != null && !CustomTaskPanes.GetIsDisposed()) {
                // A COMException with HRESULT 0x800A01A8 is swallowed; any other exception
                // propagates from this block.
                try {
                    if (taskPane.Visible) {
                        taskPane.Visible = false;
                    }
                } catch (System.Runtime.InteropServices.COMException e) when (Windows.Win32.ComHelper.GetHResult(e) == 0x800A01A8u) {
                }
            }
        }

        /// <summary>
        /// Only the debouncer is released; the panes tracked in _docPanes are left as they are.
        /// </summary>
        public void Dispose() {
            _taskPaneSizeChangeDebouncer.Dispose();
        }

        
    }
}
