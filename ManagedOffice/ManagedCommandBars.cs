/*
 * Wraps Office's command bars down to single controls. The bar collection is looked up by name, a
 * bar gives its controls collection, and that collection enumerates its controls one wrapper at a
 * time. A control exposes its caption and can be deleted. Every step builds a new wrapper with
 * release set, so nothing here is cached between reads.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Core;

namespace ManagedOffice
{
    public class ManagedCommandBars : ManagedObject
    {
        public ManagedCommandBars(CommandBars commandBars, bool release, string tag = "")
            : base(commandBars, release, tag)
        {
        }

        public CommandBars ManagedObject => (CommandBars)InnerObject;

        /// <summary>
        /// Each lookup wraps the bar anew, so two reads of the same name give two separate
        /// wrappers.
        /// </summary>
        public ManagedCommandBar this[string name] => new ManagedCommandBar(ManagedObject[name], true);
    }

    public class ManagedCommandBar : ManagedObject
    {
        public ManagedCommandBar(CommandBar commandBar, bool release, string tag = "")
            : base(commandBar, release, tag)
        {
        }

        public CommandBar ManagedObject => (CommandBar)InnerObject;

        public ManagedCommandBarControls Controls => new ManagedCommandBarControls(ManagedObject.Controls, true);
    }

    public class ManagedCommandBarControls : ManagedObject, IEnumerable<ManagedCommandBarControl>
    {
        public ManagedCommandBarControls(CommandBarControls controls, bool release, string tag = "")
            : base(controls, release, tag)
        {
        }

        public CommandBarControls ManagedObject => (CommandBarControls)InnerObject;

        /// <summary>
        /// Each control comes in its own wrapper, which the caller disposes.
        /// </summary>
        public IEnumerator<ManagedCommandBarControl> GetEnumerator()
        {
            // The COM collection yields each item as a CommandBarControl; its wrapper is built
            // only when the caller asks for the next item.
            foreach (CommandBarControl control in ManagedObject)
            {
                yield return new ManagedCommandBarControl(control, true);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ManagedCommandBarControl : ManagedObject
    {
        public ManagedCommandBarControl(CommandBarControl control, bool release, string tag = "")
            : base(control, release, tag)
        {
        }

        public CommandBarControl ManagedObject => (CommandBarControl)InnerObject;

        public string Caption => ManagedObject.Caption;

        public void Delete()
        {
            // Delete takes its Temporary argument as an object passed by reference; false makes
            // the deletion permanent, not limited to the current session.
            object temporary = false;
            ManagedObject.Delete(ref temporary);
        }
    }
}
