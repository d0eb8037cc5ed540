/*
 * The dialog window base under its other spelling, so XAML roots written as PritenoWindow resolve.
 */
namespace BrideDor.Views.Controls
{
    public class PritenoWindow : PwaWindow
    {
    }
}
