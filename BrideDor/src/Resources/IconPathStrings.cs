namespace BrideDor.Resources
{
    /// <summary>Path geometries (mini-language) of icons that view models hand to views as strings.</summary>
    public static class IconPathStrings
    {
        /// <summary>An eye: hide the items.</summary>
        public const string HideAllIcon = "M1,8 C3,3.5 13,3.5 15,8 C13,12.5 3,12.5 1,8 Z M8,5.5 A2.5,2.5 0 1 0 8,10.5 A2.5,2.5 0 1 0 8,5.5 Z";

        /// <summary>A struck-through eye: the items are hidden.</summary>
        public const string StrikedHideIcon = "M1,8 C3,3.5 13,3.5 15,8 C13,12.5 3,12.5 1,8 Z M8,5.5 A2.5,2.5 0 1 0 8,10.5 A2.5,2.5 0 1 0 8,5.5 Z M2,1 L14,15 L13,16 L1,2 Z";
    }
}
