/*
 * Asks whether to turn on live checking at the end of onboarding and records the answer as a
 * product metric when the window closes. The Yes and No buttons set DialogResult, which closes a
 * dialog window; closing it any other way leaves DialogResult null, which is tracked as Close.
 */
using BrideDor.Views.Controls;
using System.Windows;

namespace BrideDor.Views.Onboarding
{
    public partial class EnableRealTimeCheckingView : PritenoWindow
    {
        public EnableRealTimeCheckingView()
        {
            InitializeComponent();
        }

        private void OnYesButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void OnNoButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            TrackResult();
        }
        private void TrackResult()
        {
            string name;
            if (DialogResult != null)
            {
                name = DialogResult == true? "Yes" : "No";
            }
            else
            {
                name = "Close";
            }
            // Logged under the Boot metric at the end-of-onboarding location.
            PRITENOOfficeMonitor.AppInsights.TrackEvent(PRITENOOfficeMonitor.ProductMetricsType.Boot, name, PRITENOOfficeMonitor.ProductMetricsLocation.EndOfOnboarding);
        }
    }
}
