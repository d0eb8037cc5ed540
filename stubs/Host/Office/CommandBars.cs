// Stand-in for the host: Office command bars (Word's context menus, by name) with their controls, and the
// host's list of COM add-ins.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;

namespace HostStandIns.Office
{
    public class OfficeCommandBars : CommandBars
    {
        /// <summary>
        /// Only these eight named bars exist here, while Word's CommandBars collection holds many
        /// more, so looking up any other name throws.
        /// </summary>
        private readonly List<OfficeCommandBar> _bars = new[] { "Text", "Lists", "Table Text", "Table Lists", "Fields", "Spelling", "Grammar", "Comment" }
            .Select(n => new OfficeCommandBar(n)).ToList();

        public int Count => _bars.Count;
        public CommandBar this[object Index] => Index is string name
            ? _bars.FirstOrDefault(b => b.Name == name) ?? throw new ArgumentException("No command bar named " + name)
            : _bars[Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => _bars.ToList().GetEnumerator();
    }

    public class OfficeCommandBar : CommandBar
    {
        public OfficeCommandBar(string name)
        {
            Name = name;
            Items = new OfficeCommandBarControls();
        }

        public string Name { get; }
        public OfficeCommandBarControls Items { get; }
        public CommandBarControls Controls => Items;
    }

    public class OfficeCommandBarControls : CommandBarControls
    {
        internal readonly List<OfficeCommandBarButton> Items = new List<OfficeCommandBarButton>();

        public int Count => Items.Count;
        public CommandBarControl this[object Index] => Index is string caption ? Items.First(c => c.Caption == caption) : Items[Convert.ToInt32(Index) - 1];

        /// <summary>
        /// Every call adds a plain button placed by an integer Before: Type, Id, Parameter and
        /// Temporary are ignored, whereas Office builds a popup for msoControlPopup and copies a
        /// built-in control for an Id.
        /// </summary>
        public CommandBarControl Add(ref object Type, ref object Id, ref object Parameter, ref object Before, ref object Temporary)
        {
            var button = new OfficeCommandBarButton(this);
            var before = Before is int i ? i - 1 : Items.Count;
            Items.Insert(Math.Max(0, Math.Min(before, Items.Count)), button);
            return button;
        }

        /// <summary>Enumerates a copy, so controls may be deleted while enumerating.</summary>
        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    public class OfficeCommandBarButton : CommandBarButton
    {
        private readonly OfficeCommandBarControls _owner;

        public OfficeCommandBarButton(OfficeCommandBarControls owner) => _owner = owner;

        public string Caption { get; set; }
        public string Tag { get; set; }
        public bool Visible { get; set; } = true;
        public void Delete(ref object Temporary) => _owner.Items.Remove(this);

        public event _CommandBarButtonEvents_ClickEventHandler Click;

        /// <summary>What the host does when the user clicks the button.</summary>
        public bool PerformClick()
        {
            var cancelDefault = false;
            Click?.Invoke(this, ref cancelDefault);
            return cancelDefault;
        }
    }

    public class OfficeCOMAddIns : COMAddIns
    {
        private readonly List<OfficeCOMAddIn> _items = new List<OfficeCOMAddIn>();

        public OfficeCOMAddIn Register(string progId, string description, bool connect = true)
        {
            var addIn = new OfficeCOMAddIn(progId) { Description = description, Connect = connect };
            _items.Add(addIn);
            return addIn;
        }

        public int Count => _items.Count;
        public COMAddIn this[object Index] => Index is string progId ? _items.First(a => a.ProgId == progId) : _items[Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => _items.ToList().GetEnumerator();
    }

    public class OfficeCOMAddIn : COMAddIn
    {
        public OfficeCOMAddIn(string progId) => ProgId = progId;

        public string Description { get; set; }
        public string ProgId { get; }
        public bool Connect { get; set; }
        public object Object { get; set; }
    }
}
