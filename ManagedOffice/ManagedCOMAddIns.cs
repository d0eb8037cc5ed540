/*
 * Wraps Office's COMAddIns collection so callers can walk it with foreach, each entry wrapped as a
 * ManagedCOMAddIn that exposes whether it is connected and its description. The enumerator is
 * lazy: wrappers are made one at a time as the loop advances, so a loop that stops early leaves
 * the remaining add-ins unwrapped.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Core;

namespace ManagedOffice
{
    public class ManagedCOMAddIns : ManagedObject, IEnumerable<ManagedCOMAddIn>
    {
        public ManagedCOMAddIns(COMAddIns comAddIns, bool release, string tag = "")
            : base(comAddIns, release, tag)
        {
        }

        public COMAddIns ManagedObject => (COMAddIns)InnerObject;

        /// <summary>
        /// Each add-in comes in its own wrapper, which the caller disposes.
        /// </summary>
        public IEnumerator<ManagedCOMAddIn> GetEnumerator()
        {
            foreach (COMAddIn comAddIn in ManagedObject)
            {
                yield return new ManagedCOMAddIn(comAddIn, true);
            }
        }

        /// <summary>
        /// Non-generic callers get the same lazy sequence.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ManagedCOMAddIn : ManagedObject
    {
        public ManagedCOMAddIn(COMAddIn comAddIn, bool release, string tag = "")
            : base(comAddIn, release, tag)
        {
        }

        public COMAddIn ManagedObject => (COMAddIn)InnerObject;

        public bool Connect => ManagedObject.Connect;

        public string Description => ManagedObject.Description;
    }
}
