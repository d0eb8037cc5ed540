using System;

namespace MelmeFen.Dpi
{
    /// <summary>
    /// Switches the calling thread to a DPI awareness context for the scope of a using block.
    /// </summary>
    public sealed class DpiContextBlock : IDisposable
    {
        private IntPtr _previous;

        public DpiContextBlock(IntPtr dpiAwarenessContext)
        {
            _previous = DpiContext.Singleton().SetThreadContext(dpiAwarenessContext);
        }

        public void Dispose()
        {
            if (_previous != IntPtr.Zero)
                DpiContext.Singleton().SetThreadContext(_previous);
            _previous = IntPtr.Zero;
        }
    }
}
