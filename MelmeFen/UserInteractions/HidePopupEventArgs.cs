using System;

namespace MelmeFen.UserInteractions
{
    public enum HidePopupReason
    {
        Other,
        ExplicitCall,
        PositionMaybeChanged,
        EditorScrolled
    }

    public class HidePopupEventArgs : EventArgs
    {
        public HidePopupEventArgs(HidePopupReason reason)
        {
            Reason = reason;
        }

        public HidePopupReason Reason { get; }
    }
}
