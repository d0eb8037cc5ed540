using System.Windows;
using System.Windows.Controls;

namespace BrideDor.Spark
{
    /// <summary>
    /// A button with the "Continue" appearance used throughout the UI.
    /// </summary>
    public class SparkContinueButton : Button
    {
        static SparkContinueButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SparkContinueButton), new FrameworkPropertyMetadata(typeof(SparkContinueButton)));
        }
    }
}
