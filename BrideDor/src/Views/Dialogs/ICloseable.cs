/*
 * A view that a view model can close without knowing its type.
 */
namespace BrideDor.Views.Dialogs
{
    public interface ICloseable
    {
        void Close();
    }
}
