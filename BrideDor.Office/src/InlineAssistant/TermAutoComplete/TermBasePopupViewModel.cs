/*
 * Filters term-base items against the typed search string. Each change of the string recomputes a
 * list of keys, the trailing word sequences of the string, and an item passes if its text starts
 * with any key.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace BrideDor.InlineAssistant.TermAutoComplete;

public class TermBasePopupViewModel : InlineAssistantPopupViewModel<TermBaseItem>
{
  private List<string> _keyWords;
  private string         _searchString;

  public TermBasePopupViewModel(List<TermBaseItem> items) : base(items) { }

  public override string SearchString
  {
    get => _searchString;
    set
    {
      if (string.Equals(_searchString, value))
      return;

      _searchString = value;
      RaisePropertyChanged(() => SearchString);

      // Keys are recomputed only on an actual change, because the setter returns early on an equal
      // value.
      _keyWords = SplitSearchString();
    }
  }

  public override bool FilterPredicate(TermBaseItem termBaseItem, string searchString)
  {
    if (_keyWords == null || _keyWords.Count == 0)
    return true;

    // Keys are tried shortest first; the untrimmed key is stored on the item. With keys "rate" and
    // "base rate", an item "Rate cap" matches "rate".
    var keyFound = _keyWords.FirstOrDefault(item => termBaseItem.Text.StartsWith(item.Trim(), StringComparison.OrdinalIgnoreCase));
    if (keyFound != null)
    {
      termBaseItem.SearchString = keyFound;
      return true;
    }

    return false;
  }

  public override void Reset()
  {
    foreach (var item in Items)
    item.SearchString = null;

    base.Reset();
  }

  private List<string> SplitSearchString()
  {
    var closers = new[] { " " };

    var resultString = "";
    var arrayString = new List<string>();

    if (string.IsNullOrEmpty(SearchString))
      return arrayString;

    // The capturing group keeps whitespace as tokens. Tracing "base rate": tokens base, space,
    // rate give "rate", skip " rate" because its token is a space, then add "base rate".
    var words = Regex.Split(SearchString, "(\\s)").Where(word => !string.IsNullOrEmpty(word)).ToArray();
    for (var i = words.Length - 1; i >= 0; i--)
    {
      var word = words[i];
      resultString = word + resultString;

      if (!closers.Contains(word))
        arrayString.Add(resultString);
    }

    return arrayString;
  }
}
