/*
 * The add-in's push button (a Button under its own name, so styles can target it).
 */
using System.Windows.Controls;

namespace BrideDor.Views.Controls
{
    public class PritenoButton : Button
    {
    }
}
