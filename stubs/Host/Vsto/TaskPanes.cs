// Stand-in for the host: the VSTO runtime's custom task panes (Microsoft.Office.Tools). A pane holds a WinForms
// UserControl, is docked at the right of a host window, and knows its visibility and width.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools
{
    public class CustomTaskPaneCollection : IEnumerable<CustomTaskPane>, IDisposable
    {
        private readonly List<CustomTaskPane> _panes = new List<CustomTaskPane>();

        public int Count => _panes.Count;
        public CustomTaskPane this[int index] => _panes[index];

        /// <summary>
        /// The pane is given no window here and Window stays null, whereas VSTO attaches a pane
        /// added this way to the active window.
        /// </summary>
        public CustomTaskPane Add(UserControl control, string title) => Add(control, title, null);

        public CustomTaskPane Add(UserControl control, string title, object window)
        {
            var pane = new CustomTaskPane(control, title, window);
            _panes.Add(pane);
            return pane;
        }

        public bool Remove(CustomTaskPane customTaskPane)
        {
            if (!_panes.Remove(customTaskPane)) return false;
            customTaskPane.Dispose();
            return true;
        }

        public void RemoveAt(int index) => Remove(_panes[index]);

        public void Dispose()
        {
            foreach (var pane in _panes.ToList()) Remove(pane);
        }

        public IEnumerator<CustomTaskPane> GetEnumerator() => _panes.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CustomTaskPane : IDisposable
    {
        private readonly object _window;
        private bool _visible;

        public CustomTaskPane(UserControl control, string title, object window)
        {
            Control = control;
            Title = title;
            _window = window;
        }

        public UserControl Control { get; private set; }
        public string Title { get; }

        /// <summary>The host window the pane belongs to; null once that window is closed.</summary>
        public object Window => _window is HostStandIns.Word.WordWindow w && !w.IsOpen ? null : _window;

        public MsoCTPDockPosition DockPosition { get; set; } = MsoCTPDockPosition.msoCTPDockPositionRight;

        public int Width
        {
            get => Control?.Width ?? 0;
            set { if (Control != null) Control.Width = value; }
        }

        /// <summary>
        /// The control's height is set whatever the dock position, whereas VSTO throws when the
        /// height of a pane docked left or right is set.
        /// </summary>
        public int Height
        {
            get => Control?.Height ?? 0;
            set { if (Control != null) Control.Height = value; }
        }

        public bool Visible
        {
            get => _visible;
            set
            {
                if (_visible == value) return;
                _visible = value;
                VisibleChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler VisibleChanged;

        public void Dispose()
        {
            Control?.Dispose();
            Control = null;
        }
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>Makes the ribbon's elements.</summary>
    public class RibbonFactory
    {
        public RibbonTab CreateRibbonTab() => new RibbonTab();
    }

    public class RibbonTab
    {
        public string Label { get; set; }
    }

    /// <summary>Base of a designer-made ribbon.</summary>
    public class RibbonBase : System.ComponentModel.Component
    {
        protected RibbonBase(RibbonFactory factory) => Factory = factory;

        public RibbonFactory Factory { get; }
    }
}

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    /// <summary>Marks a host-cached data member. The add-in reads the runtime's version off this type's assembly.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class CachedAttribute : Attribute
    {
    }
}
