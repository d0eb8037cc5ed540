namespace BrideDor.ViewModels.SettingsPriteno
{
    /// <summary>The tabs of the settings dialog.</summary>
    public enum ESettingsTabTypes
    {
        Analysis,
        License
    }
}
