/*
 * Dialog window that always gets a Win32 owner before it is shown, caps its size to the working
 * area of its screen, and centers itself once its handle exists. Show and ShowDialog fill in
 * OwnerHandle from the registered IDialogOwnerProvider when neither Owner nor OwnerHandle is set.
 * MeasureOverride applies the screen cap on the first pass that has a handle, and
 * OnSourceInitialized picks the centering target.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using BrideDor.ExtensionMethods;
using BrideDor.Utils;
using Winforms = System.Windows.Forms;

namespace BrideDor.Views.Controls
{
    public class PwaWindow : Window
    {
        private readonly WindowInteropHelper _interopHelper;
        private readonly IDialogOwnerProvider _dialogOwnerProvider;
        private bool _maxSizeSet;

        public PwaWindow()
        {
            App.EnsureApp();
            _interopHelper = new WindowInteropHelper(this);
            // Resolved at construction, so an IDialogOwnerProvider must be registered in SimpleIoc
            // before any PwaWindow is created.
            _dialogOwnerProvider = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<IDialogOwnerProvider>();
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        public IntPtr Handle => _interopHelper.Handle;

        public IntPtr OwnerHandle
        {
            get => _interopHelper.Owner;
            set => _interopHelper.Owner = value;
        }

        public IntPtr PlacementTargetHandle { get; set; }

        /// <summary>
        /// These hide Window.Show and ShowDialog rather than override them, so a call made through
        /// a Window-typed reference skips EnsureOwner.
        /// </summary>
        public new void Show()
        {
            EnsureOwner();
            base.Show();
        }

        public new bool? ShowDialog()
        {
            EnsureOwner();
            return base.ShowDialog();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Runs on every measure until the cap is settled. A pass before the handle exists
            // changes nothing, and a MaxWidth or MaxHeight set locally is never overwritten.
            if (!_maxSizeSet)
            {
                if (ReadLocalValue(MaxWidthProperty) == DependencyProperty.UnsetValue ||
                    ReadLocalValue(MaxHeightProperty) == DependencyProperty.UnsetValue)
                {
                    if (_interopHelper.Handle != IntPtr.Zero)
                    {
                        var screen = Winforms.Screen.FromHandle(_interopHelper.Handle);
                        var workingArea = DpiHelper.RectFromScreen(this, screen.WorkingArea);

                        if (ReadLocalValue(MaxWidthProperty) == DependencyProperty.UnsetValue)
                        {
                            MaxWidth = workingArea.Width;
                        }

                        if (ReadLocalValue(MaxHeightProperty) == DependencyProperty.UnsetValue)
                        {
                            MaxHeight = workingArea.Height;
                        }

                        _maxSizeSet = true;
                    }
                }
                else
                {
                    _maxSizeSet = true;
                }
            }

            return base.MeasureOverride(availableSize);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // A placement target handle wins over owner centering, even when WindowStartupLocation
            // is CenterOwner.
            if (PlacementTargetHandle != IntPtr.Zero)
            {
                this.CenterOn(PlacementTargetHandle);
            }
            else if (WindowStartupLocation == WindowStartupLocation.CenterOwner)
            {
                this.CenterOnOwner();
            }
        }

        private void EnsureOwner()
        {
            // Setting Owner will override OwnerHandle
            if (Owner == null && OwnerHandle == IntPtr.Zero)
            {
                OwnerHandle = _dialogOwnerProvider.GetDialogOwner();
            }
        }
    }
}
