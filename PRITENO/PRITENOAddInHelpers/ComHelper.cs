using System.Runtime.InteropServices;

namespace Windows.Win32
{
    public static class ComHelper
    {
        /// <summary>Releases a COM object now; anything that is no COM object (or is already gone) is left alone.</summary>
        public static void TryRelease(object comObject)
        {
            if (comObject != null && Marshal.IsComObject(comObject))
            {
                try
                {
                    Marshal.ReleaseComObject(comObject);
                }
                catch
                {
                    // already released
                }
            }
        }

        /// <summary>The HRESULT of a COM exception as the unsigned number the Office docs print.</summary>
        public static uint GetHResult(COMException exception)
        {
            return unchecked((uint)exception.ErrorCode);
        }
    }
}
