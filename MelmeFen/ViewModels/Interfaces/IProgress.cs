namespace MelmeFen.ViewModels.Interfaces
{
    /// <summary>
    /// Shows how far a long analysis has come.
    /// </summary>
    public interface IProgress
    {
        void UpdateStatus(string status, int step = 0, double percentage = 0);
    }
}
