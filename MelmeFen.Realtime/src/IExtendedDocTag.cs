/*
 * The contract for a tag found in checked text: two pairs of positions (StartPos/EndPos and the
 * InDoc pair), category and colors, suggestions, report, help and rephrase details.
 * OverlappingLevel is the only member with a setter. Positions, report and help id change only
 * through the Adjust and Set methods. CreateCopy yields a tag for a given text.
 */
using System.Collections.Generic;
using System.Drawing;

namespace MelmeFen.Realtime
{
    public interface IExtendedDocTag
    {
        Color Color { get; }
        string Text { get; }
        string Category { get; }
        string Subcategory { get; }
        int StartPos { get; }
        int EndPos { get; }
        int StartPosInDoc { get; }
        int EndPosInDoc { get; }
        List<string> Suggestions { get; }
        string Report { get; }
        string Id { get; }
        string HashId { get; }
        bool Invisible { get; }
        string Hint { get; }
        string HelpId { get; }
        long? HelpArticleId { get; }
        List<string> Urls { get; }
        string RealtimeCategory { get; }
        Color RealtimeColor { get; }
        string RephraseContext { get; }
        string RephraseModel { get; }
        bool AllowOverlaps { get; }
        int OverlappingLevel { get; set; }
        string PremiumState { get; }
        string Example { get; }

        void AdjustPosition(int start, int end);
        void AdjustPositionOfUnderlyingTag(int start, int end);
        IExtendedDocTag CreateCopy(string text);
        void SetReportAndHelpId(string report, string helpId);
    }
}
