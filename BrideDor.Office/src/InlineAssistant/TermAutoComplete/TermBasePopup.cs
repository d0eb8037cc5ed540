/*
 * Provides the Word term-base suggestion popup, opened by typing a space while Ctrl is held.
 * Before it shows, it reads up to three words before the caret on the caret's line and appends
 * them to the view model's search string, which the view model splits into keys for filtering.
 * ReloadItems fetches items from the term-base service using the stored ETag and loads any
 * returned list on the dispatcher thread. Selection hands back the chosen item's text and the
 * typed key it matched.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Word;
using BrideDor.PritenoService;
using MelmeFen.HighlightsOverlay;
using Windows.Win32;
using Task = System.Threading.Tasks.Task;

namespace BrideDor.InlineAssistant.TermAutoComplete;

public class TermBasePopup : InlineAssistantPopup<TermBaseItem>
{
  /// <summary>
  /// A count of words, not characters, passed to GetWordsBeforeCaret.
  /// </summary>
  private const int MaxTermSearchLength = 3;
  /// <summary>
  /// Win32 virtual-key code for the Ctrl key.
  /// </summary>
  private const int VirtualKeyControl = 0x11;
  private readonly TermBasePopupView _termBasePopupView;
  private readonly TermBasePopupViewModel _termBasePopupViewModel;
  private readonly ITermBaseService _termBaseService;

  /// <summary>
  ///   ETag for caching
  /// </summary>
  private string _eTag;

  public override int LeftOffset => 25;

  public override InlineAssistantPopupViewModel<TermBaseItem> ViewModel => _termBasePopupViewModel;

  /// <summary>
  /// Use this method when you want to set all the data in popup after creation
  /// </summary>
  /// <param name="callback"></param>
  /// <returns></returns>
  public static TermBasePopup Create(Action<string, string> callback)
  {
    return new TermBasePopup(null, callback);
  }

  /// <summary>
  /// Use this constructor to set all the data when first creating the term base popup
  /// </summary>
  /// <param name="termBaseItems"></param>
  /// <param name="callback"></param>
  public TermBasePopup(List<TermBaseItem> termBaseItems, Action<string, string> callback)
  {
    // Create passes null, so this gives the view model an empty list to start from.
    termBaseItems ??= new List<TermBaseItem>();
    _termBasePopupView = new TermBasePopupView();
    _termBasePopupViewModel = new TermBasePopupViewModel(termBaseItems);

    Callback = callback;

    DataContext = _termBasePopupViewModel;
    Child = _termBasePopupView;

    ShortcutKey = " ";

    _termBaseService = new TermBaseService();
  }

  /// <summary>
  /// Check if this is my keyboard shortcut
  /// </summary>
  /// <param name="char"></param>
  /// <returns></returns>
  public override bool IsMyShortcut(string @char)
  {
    // Both checks must pass: the base shortcut test on the character and the Ctrl key being held
    // right now.
    return base.IsMyShortcut(@char) && IsKeyDown(VirtualKeyControl);
  }

  /// <inheritdoc />
  public override string GetSelectedContent()
  {
    if (_termBasePopupViewModel.SelectedItem == null)
    return null;

    return _termBasePopupViewModel.SelectedItem.Text;
  }

  /// <inheritdoc />
  public override string GetSearchString()
  {
    if (_termBasePopupViewModel.SelectedItem == null)
    return null;

    // FilterPredicate stores on the item the typed key that matched it, so this is null for an
    // item that no key has matched.
    return _termBasePopupViewModel.SelectedItem.SearchString;
  }

  public override void BeforeShow()
  {
    var window = GetActiveWindowFunc();
    // The cast requires the active window to be a ManagedOffice.ManagedWindow; its selection range
    // marks the caret.
    var wordsBeforeCaret = GetWordsBeforeCaret(((ManagedOffice.ManagedWindow)window.Window).Selection.ManagedObject.Range, MaxTermSearchLength);
    ViewModel.AppendSearchString(wordsBeforeCaret);
  }

  /// <inheritdoc />
  public override void ScrollIntoCurrentItem()
  {
    var selectedItem = _termBasePopupView.TermBaseItemListBox.SelectedItem;
    if (selectedItem == null)
    return;

    _termBasePopupView.TermBaseItemListBox.ScrollIntoView(selectedItem);
  }

  /// <summary>
  /// Builds the text by prepending each word it steps back over, so the result reads left to right;
  /// it stops at numberOfWords counted words, at a null range, or once a word lies on a different
  /// line than the range's first character.
  /// </summary>
  public string GetWordsBeforeCaret(Range currentRange, int numberOfWords)
  {
    long characterFirstLine = currentRange.Information[WdInformation.wdFirstCharacterLineNumber];
    Range workingRange = currentRange;
    var searchCount = 1;
    var count = 1;
    var wordsBeforeCaret = "";

    while (workingRange != null && searchCount <= numberOfWords && workingRange.Information[WdInformation.wdFirstCharacterLineNumber] == characterFirstLine)
    {
      var currentWord = workingRange.Words[1].Text;
      // Paragraph marks are neither added nor counted toward numberOfWords.
      if (currentWord != "\r")
      {
        wordsBeforeCaret = currentWord + wordsBeforeCaret;
        searchCount += 1;
      }

      // Steps back from the original range rather than the working one, so count grows by one each
      // pass to reach one more word back.
      workingRange = currentRange.Previous(WdUnits.wdWord, count);
      count += 1;
    }

    return wordsBeforeCaret;
  }

  public override async Task ReloadItems()
  {
    var order = await _termBaseService.GetTermBaseItems(_eTag);
    if (order != null)
    {
      // The ETag and the items are updated together inside a single dispatcher call.
      await Dispatcher.BeginInvoke(new Action(() => { _eTag = order.ETag;
      _termBasePopupViewModel.LoadItems(order.TermBaseItems); }));
    }
  }

  public override bool AllowSpace => true;

  public override string FeatureName => "TermBaseInlineAssistant";

  private static bool IsKeyDown(int key)
  {
    // GetKeyState sets the high-order bit while the key is down.
    return (PInvoke.GetKeyState(key) & 0x8000) == 0x8000;
  }
}
