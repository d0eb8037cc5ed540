/*
 * Adds and removes keyboard hook callbacks that take Win32 hook arguments and a handled flag.
 */
using Windows.Win32.Foundation;

namespace BrideDor;

public interface IKeyboardMonitor
{
    void AddHook(KeyboardHook hook);

    void RemoveHook(KeyboardHook hook);
}

public delegate LRESULT KeyboardHook(int code, WPARAM wParam, LPARAM lParam, ref bool handled);
