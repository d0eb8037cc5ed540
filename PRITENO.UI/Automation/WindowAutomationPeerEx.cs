using System.Windows;
using System.Windows.Automation.Peers;

namespace PRITENO.UI.Automation;

/// <summary>
/// Automation peer of a window that reports the given name instead of the window title.
/// </summary>
public class WindowAutomationPeerEx : WindowAutomationPeer
{
    private readonly string _name;

    public WindowAutomationPeerEx(Window owner, string name) : base(owner)
    {
        _name = name;
    }

    protected override string GetNameCore() => _name ?? base.GetNameCore();
}
