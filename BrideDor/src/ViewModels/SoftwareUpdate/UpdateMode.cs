namespace BrideDor.ViewModels.SoftwareUpdate
{
    /// <summary>How updates are installed.</summary>
    public enum UpdateMode
    {
        Automatic,
        Manual,
        Disabled
    }
}
