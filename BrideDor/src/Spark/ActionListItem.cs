using GalaSoft.MvvmLight;

namespace BrideDor.Spark
{
    /// <summary>
    /// An item in the action list.
    /// </summary>
    public class ActionListItem : ObservableObject
    {
    }
}
