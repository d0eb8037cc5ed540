using System;
using System.Runtime.InteropServices;

namespace ManagedOffice
{
    /// <summary>
    /// Wraps an Office object. When the wrapper owns its reference (release = true), Dispose releases the COM object.
    /// </summary>
    public class ManagedObject : IDisposable
    {
        private readonly bool _release;
        private bool _released;

        public ManagedObject(object innerObject, bool release, string tag = "")
        {
            InnerObject = innerObject ?? throw new ArgumentNullException(nameof(innerObject));
            _release = release;
            Tag = tag;
        }

        public object InnerObject { get; }

        /// <summary>
        /// Free text the creator gives the wrapper (who made it, for what).
        /// </summary>
        public string Tag { get; }

        public object GetRawManagedObject()
        {
            return InnerObject;
        }

        public void Dispose()
        {
            if (!_release || _released)
            {
                return;
            }

            _released = true;
            if (Marshal.IsComObject(InnerObject))
            {
                Marshal.ReleaseComObject(InnerObject);
            }
        }
    }
}
