// Stand-in for the host: Office's shared object model (Microsoft.Office.Core) beyond the types part 2 embeds:
// ribbon callbacks, command bars (context menus) and the list of COM add-ins. In-memory classes: HostStandIns.Office.
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    public partial interface IRibbonControl
    {
        object Context { get; }
        string Tag { get; }
    }

    [ComImport, Guid("4C5D6E7F-8091-4A2B-BCAD-9E8F7A6B5C4D")]
    public interface IRibbonUI
    {
        void Invalidate();
        void InvalidateControl(string ControlID);
    }

    [ComImport, Guid("5D6E7F80-91A2-4B3C-8DBE-AF9A8B7C6D5E")]
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    /// <summary>
    /// Only two control types are listed here, while Office's MsoControlType has many more, such as
    /// edit boxes and combo boxes.
    /// </summary>
    public enum MsoControlType { msoControlButton = 1, msoControlPopup = 10 }

    [ComImport, Guid("6E7F8091-A2B3-4C4D-9ECF-B0AB9C8D7E6F")]
    public interface CommandBars : IEnumerable
    {
        int Count { get; }
        CommandBar this[object Index] { get; }
    }

    [ComImport, Guid("7F8091A2-B3C4-4D5E-AFD0-C1BCAD9E8F70")]
    public interface CommandBar
    {
        string Name { get; }
        CommandBarControls Controls { get; }
    }

    [ComImport, Guid("8091A2B3-C4D5-4E6F-B0E1-D2CDBEAF9081")]
    public interface CommandBarControls : IEnumerable
    {
        int Count { get; }
        CommandBarControl this[object Index] { get; }
        CommandBarControl Add([Optional] ref object Type, [Optional] ref object Id, [Optional] ref object Parameter, [Optional] ref object Before, [Optional] ref object Temporary);
    }

    [ComImport, Guid("91A2B3C4-D5E6-4F70-81F2-E3DECFB0A192")]
    public interface CommandBarControl
    {
        string Caption { get; set; }
        string Tag { get; set; }
        bool Visible { get; set; }
        void Delete([Optional] ref object Temporary);
    }

    [ComImport, Guid("A2B3C4D5-E6F7-4081-92A3-F4EFD0C1B2A3")]
    public interface CommandBarButton : CommandBarControl
    {
        event _CommandBarButtonEvents_ClickEventHandler Click;
    }

    [ComImport, Guid("B3C4D5E6-F708-4192-A3B4-05F0E1D2C3B4")]
    public interface COMAddIns : IEnumerable
    {
        int Count { get; }
        COMAddIn this[object Index] { get; }
    }

    [ComImport, Guid("C4D5E6F7-0819-42A3-B4C5-1601F2E3D4C5")]
    public interface COMAddIn
    {
        string Description { get; set; }
        string ProgId { get; }
        bool Connect { get; set; }
        object Object { get; set; }
    }
}
