/*
 * Suggests term base items in a popup that requires Control for its space shortcut. BeforeShow
 * seeds the search with text before the caret. ReloadItems fetches items from the term base
 * service with a cached ETag and loads them into the view model.
 */
using BrideDor.PritenoService;
using BrideDor.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace BrideDor.InlineAssistant.TermAutoComplete
{
    public class TermBasePopup : InlineAssistantPopup<TermBaseItem>
    {
        private const int MaxTermSearchLength = 3;
        private const int VkControl = 0x11;

        private readonly TermBasePopupView _termBasePopupView;
        private readonly TermBasePopupViewModel _termBasePopupViewModel;
        private readonly ITermBaseService _termBaseService;
        private string _eTag;

        public override int LeftOffset => 25;
        public override InlineAssistantPopupViewModel<TermBaseItem> ViewModel => _termBasePopupViewModel;

        public static TermBasePopup Create(Action<string, string> callback)
        {
            // Starts with no items, which arrive through ReloadItems.
            return new TermBasePopup(null, callback);
        }

        public TermBasePopup(List<TermBaseItem> termBaseItems, Action<string, string> callback)
        {
            termBaseItems = termBaseItems ?? new List<TermBaseItem>();
            _termBasePopupView = new TermBasePopupView();
            _termBasePopupViewModel = new TermBasePopupViewModel(termBaseItems);
            Callback = callback;
            DataContext = _termBasePopupViewModel;
            Child = _termBasePopupView;
            ShortcutKey = " ";
            _termBaseService = new TermBaseService();
        }

        public override bool IsMyShortcut(string @char)
        {
            // Besides the base check, Control must be down when the character arrives.
            return base.IsMyShortcut(@char) && KeyboardHooker.IsKeyDown(VkControl);
        }

        public override string GetSelectedContent()
        {
            return _termBasePopupViewModel.SelectedItem?.Text;
        }

        public override string GetSearchString()
        {
            // Returns the matched part of the typed text, stored by the view model's filter. It is
            // null when nothing is selected.
            return _termBasePopupViewModel.SelectedItem?.SearchString;
        }

        public override void BeforeShow()
        {
            var overlaidWindow = GetActiveWindowFunc();
            // MaxTermSearchLength is passed as the limit for the text taken before the caret.
            var keyWord = GetWordsBeforeCaret(overlaidWindow.Window.Selection.ManagedObject.Range, MaxTermSearchLength);

            ViewModel.AppendSearchString(keyWord);
        }

        public override void ScrollIntoCurrentItem()
        {
            var item = _termBasePopupView.TermBaseItemListBox.SelectedItem;
            if (item == null)
            {
                return;
            }
            _termBasePopupView.TermBaseItemListBox.ScrollIntoView(item);
        }

        public override async Task ReloadItems()
        {
            // The ETag from the last successful load is sent. A null result leaves the current
            // items and ETag unchanged.
            var result = await this._termBaseService.GetTermBaseItems(this._eTag);

            if (result != null)
            {
                // The ETag and the items are updated together on the dispatcher thread that owns
                // the bound view.
                await this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this._eTag = result.ETag;
                    ViewModel.LoadItems(result.TermBaseItems);
                }));
            }
        }

        public override bool AllowSpace => true;
        /// <summary>
        /// KeyboardHooker.RemoveHandler finds this popup by this name.
        /// </summary>
        public override string FeatureName => "TermBaseInlineAssistant";
    }
}
