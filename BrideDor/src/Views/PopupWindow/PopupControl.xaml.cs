/*
 * Hosts a popup that shows either a correction view or a transform view, and swaps the transform
 * view's child between a rephrase control and a smart template control depending on the options
 * type. The two control properties keep each child's RequestClose event wired to hiding the owning
 * PopupWindow. The mode methods and ClearData reset those properties before touching
 * TransformContainer, so a dropped child stops reaching the popup. Button and hyperlink clicks
 * queue a hide on the dispatcher, tied to the popup's Id at click time.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using PRITENO.UI;
using MelmeFen.Office;
using MelmeFen.Rephrase;
using BrideDor.Rephrase;
using BrideDor.SmartTemplate;

namespace BrideDor.Views.PopupWindow {
    /// <summary>
    /// Interaction logic for PopupControl.xaml
    /// </summary>
    public partial class PopupControl : UserControl {
        readonly PopupWindow _popup;

        RephraseControl? _rephraseControl;
        SmartTemplateControl? _smartTemplateControl;

        public PopupControl(PopupWindow popup) {
            _popup = popup ?? throw new System.ArgumentNullException(nameof(popup));

            InitializeComponent();

            AutomationProperties.SetAutomationId(this, "PritenoCorrectionPopup");
        }

        /// <summary>
        /// The setter moves the RequestClose handler from the old control to the new one, so only
        /// the current child can close the popup; assigning null just detaches it.
        /// </summary>
        RephraseControl? RephraseControl {
            get => _rephraseControl;
            set {
                if(_rephraseControl != value) {
                    if(_rephraseControl != null) {
                        _rephraseControl.RequestClose -= OnRequestClose;
                    }

                    _rephraseControl = value;

                    if(_rephraseControl != null) {
                        _rephraseControl.RequestClose += OnRequestClose;
                    }
                }
            }
        }

        SmartTemplateControl? SmartTemplateControl {
            get => _smartTemplateControl;
            set {
                if(_smartTemplateControl != value) {
                    if(_smartTemplateControl != null) {
                        _smartTemplateControl.RequestClose -= OnRequestClose;
                    }

                    _smartTemplateControl = value;

                    if(_smartTemplateControl != null) {
                        _smartTemplateControl.RequestClose += OnRequestClose;
                    }
                }
            }
        }

        internal void EnterCorrectionMode() {
            // Nulling both properties detaches their RequestClose handlers before
            // TransformContainer drops the child.
            RephraseControl = null;
            SmartTemplateControl = null;
            TransformContainer.Child = null;
            TransformRoot.Visibility = Visibility.Collapsed;
            CorrectionRoot.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The options' runtime type picks the child: RephraseOptions gives a RephraseControl,
        /// ExtendedRephraseOptions gives a SmartTemplateControl, and null or any other type throws
        /// ArgumentOutOfRangeException before visibility changes.
        /// </summary>
        internal void EnterRephraseMode(IOfficeRange target, RephraseOptionsBase? options) {
            if(options is RephraseOptions simpleOptions) {
                // Clearing the other property first leaves only one child subscribed to
                // RequestClose.
                SmartTemplateControl = null;

                RephraseControl = new(target, simpleOptions);
                TransformContainer.Child = RephraseControl;
            }
            else if(options is ExtendedRephraseOptions extendedOptions) {
                RephraseControl = null;

                SmartTemplateControl = new(
                    extendedOptions.AnalysisContext,
                    extendedOptions.SmartTemplateOptions,
                    target,
                    _popup);
                TransformContainer.Child = SmartTemplateControl;
            }
            else {
                throw new System.ArgumentOutOfRangeException(nameof(options)); 
            }

            CorrectionRoot.Visibility = Visibility.Collapsed;
            TransformRoot.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Unlike EnterCorrectionMode, this hides the transform view without making CorrectionRoot
        /// visible.
        /// </summary>
        internal void ClearData() {
            DataContext = null;
            RephraseControl = null;
            SmartTemplateControl = null;
            TransformContainer.Child = null;
            TransformRoot.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Only clicks from a Button or Hyperlink close the popup. The hide is queued so the click
        /// finishes first. The captured Id makes the queued call do nothing if the popup's Id has
        /// changed by the time it runs.
        /// </summary>
        private void RealtimeHighlightControl_Click(object sender, RoutedEventArgs e) {
            if(e.OriginalSource is Button || e.OriginalSource is Hyperlink) {
                if(_popup.IsOpen) {
                    var popupId = _popup.Id;
                    Dispatcher.BeginInvoke(
                        new System.Action(() => HidePopup(popupId)));
                }
            }
        }

        void OnRequestClose(object? sender, System.EventArgs e) {
            HidePopup();
        }

        void HidePopup() {
            _popup.HidePopup();
        }

        void HidePopup(System.Guid popupId) {
            if(_popup.Id == popupId) {
                HidePopup();
            }
        }
    }
}
