/*
 * Provides a templated goal card whose look comes from a theme style keyed by its type. When the
 * template is applied, it finds the optional HelpButton and PurchaseButton parts and wires their
 * clicks. Help passes the rectangle from GetAbsolutePlacement to the bound GoalViewModel's
 * HelpCommand. Purchase starts an upgrade request tagged with the goals panel location.
 */
using System.Windows;
using System.Windows.Controls;
using BrideDor.ViewModels.Goals;
using BrideDor.Views.AAUtils;
using PRITENOOfficeMonitor;

namespace BrideDor.Views.Goals
{
    public class GoalControl : Control
    {
        public static readonly DependencyProperty CornerRadiusProperty;

        static GoalControl()
        {
            // Registered without metadata, so the value is default(CornerRadius) until a style or
            // template sets it.
            CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(GoalControl));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(GoalControl), new FrameworkPropertyMetadata(typeof(GoalControl)));
        }
        
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
        
        private Button HelpButton { get; set; }

        private Button PurchaseButton { get; set; }

        public override void OnApplyTemplate()
        {
            // Handlers are detached from the previous template's buttons first, so reapplying a
            // template never leaves duplicate or stale subscriptions.
            if (HelpButton != null)
            {
                HelpButton.Click -= HelpButton_Click;
            }

            if (PurchaseButton != null)
            {
                PurchaseButton.Click -= PurchaseButton_Click;
            }

            base.OnApplyTemplate();

            // Parts are optional: a template that lacks either button, or supplies something other
            // than a Button, just leaves that action unwired.
            HelpButton = GetTemplateChild("HelpButton") as Button;

            if (HelpButton != null)
            {
                HelpButton.Click += HelpButton_Click;
            }

            PurchaseButton = GetTemplateChild("PurchaseButton") as Button;

            if (PurchaseButton != null)
            {
                PurchaseButton.Click += PurchaseButton_Click;
            }
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless the DataContext is a GoalViewModel.
            var data = DataContext as GoalViewModel;
            if (data != null)
            {
                var rect = this.GetAbsolutePlacement(true);

                data.HelpCommand.Execute(rect);
            }
        }
        
        private void PurchaseButton_Click(object sender, RoutedEventArgs e)
        {
            PurchaseHelper.RequestPurchase(ProductMetricsLocation.UpgradeButton_GoalsPanel);
        }
    }
}
