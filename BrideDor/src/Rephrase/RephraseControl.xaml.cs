/*
 * Rephrase panel shown in the popup: builds its RephraseViewModel from the target range and
 * options, loads the rephrasings once it is loaded, applies a clicked suggestion and asks the
 * host to close when the apply is complete or the close button is pressed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MelmeFen.Office;
using MelmeFen.Rephrase;

namespace BrideDor.Rephrase
{
    public partial class RephraseControl : UserControl
    {
        private bool _loaded;

        public RephraseControl(IOfficeRange target, RephraseOptions options)
        {
            InitializeComponent();

            ViewModel = new RephraseViewModel(target, options);
            DataContext = ViewModel;

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        public RephraseViewModel ViewModel { get; }

        public event EventHandler RequestClose;

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_loaded) return;
            _loaded = true;
            ViewModel.LoadRephrasingsAsync();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.Cleanup();
        }

        private async void Suggestion_Click(object sender, RoutedEventArgs e)
        {
            // Clicks of the copy button inside the presenter bubble up here too.
            if (e.OriginalSource != sender) return;

            var suggestion = ((RephraseSuggestionPresenter)sender).Suggestion;
            if (suggestion == null) return;

            var result = await ViewModel.ApplySuggestion(suggestion);
            if (result != null && result.ApplyCompleted)
                RequestClose?.Invoke(this, EventArgs.Empty);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            RequestClose?.Invoke(this, EventArgs.Empty);
        }
    }
}
