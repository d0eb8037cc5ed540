/*
 * Holds a block's text and its formatting array, both set once by the constructor with no null
 * checks.
 */
using MelmeFen.Realtime.ApiClasses;

namespace MelmeFen.Realtime
{
  public class DocumentBlockInfo
  {
    public DocumentBlockInfo(string text, ApiTextFormatting[] formatting)
    {
      Text=text;
      Formatting=formatting;
    }

    public string Text { get; }
    public ApiTextFormatting[] Formatting { get; }
  }
}
