/*
 * Maps highlight keys to colours from fixed tables, and every name lookup ignores case. GetColor
 * tries the category first, then the report, then DefaultColor. GetRealtimeColor accepts a known
 * colour name or a #RRGGBB string and falls back to DefaultColor. GetColorForTables cycles through
 * a fixed list of ten colours.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace MelmeFen.Highlights
{
    /// <summary>
    /// Colours of highlights: by report and category, by table colour index, and by realtime colour name.
    /// </summary>
    public static class HighlightPalette
    {
        /// <summary>
        /// Returned whenever no table or parse gives a match.
        /// </summary>
        private static readonly Color DefaultColor = Color.FromArgb(0xE5, 0x39, 0x35);

        /// <summary>
        /// Ten entries, which GetColorForTables wraps around.
        /// </summary>
        private static readonly Color[] TableColors =
        {
            Color.FromArgb(0xE5, 0x39, 0x35), Color.FromArgb(0x1E, 0x88, 0xE5), Color.FromArgb(0x43, 0xA0, 0x47),
            Color.FromArgb(0xFB, 0x8C, 0x00), Color.FromArgb(0x8E, 0x24, 0xAA), Color.FromArgb(0x00, 0xAC, 0xC1),
            Color.FromArgb(0xF4, 0x51, 0x1E), Color.FromArgb(0x6D, 0x4C, 0x41), Color.FromArgb(0xD8, 0x1B, 0x60),
            Color.FromArgb(0x7C, 0xB3, 0x42)
        };

        /// <summary>
        /// Keys compare ignoring case, so the casing of incoming category names does not matter.
        /// </summary>
        private static readonly Dictionary<string, Color> CategoryColors = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase)
        {
            { "grammarspelling", Color.FromArgb(0xE5, 0x39, 0x35) },
            { "grammargrammar", Color.FromArgb(0xFB, 0x8C, 0x00) },
            { "morereadable", Color.FromArgb(0x1E, 0x88, 0xE5) },
            { "betterstyle", Color.FromArgb(0x8E, 0x24, 0xAA) },
            { "TERM_INFORMATION", Color.FromArgb(0x75, 0x75, 0x75) },
        };

        private static readonly Dictionary<string, Color> ReportColors = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase)
        {
            { "grammar", Color.FromArgb(0xE5, 0x39, 0x35) },
            { "grammarheavy", Color.FromArgb(0xFB, 0x8C, 0x00) },
            { "allconsistency", Color.FromArgb(0x43, 0xA0, 0x47) },
            { "style", Color.FromArgb(0x1E, 0x88, 0xE5) },
        };

        private static readonly Dictionary<string, Color> RealtimeColors = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase)
        {
            { "red", Color.FromArgb(0xE5, 0x39, 0x35) },
            { "orange", Color.FromArgb(0xFB, 0x8C, 0x00) },
            { "yellow", Color.FromArgb(0xFD, 0xD8, 0x35) },
            { "green", Color.FromArgb(0x43, 0xA0, 0x47) },
            { "blue", Color.FromArgb(0x1E, 0x88, 0xE5) },
            { "purple", Color.FromArgb(0x8E, 0x24, 0xAA) },
            { "grey", Color.FromArgb(0x75, 0x75, 0x75) },
        };

        /// <summary>
        /// Colour of a numbered table entry, 1-based; the palette repeats.
        /// </summary>
        public static Color GetColorForTables(int colorIndex)
        {
            // Indexes below 1 are clamped to 1: index 1 gives the first colour, 10 the tenth, 11
            // the first again, and 0 or -5 the first.
            return TableColors[(Math.Max(colorIndex, 1) - 1) % TableColors.Length];
        }

        public static Color GetColor(string report, string category)
        {
            // Category wins over report, so a known category still gets its colour when the report
            // is unknown.
            if (category != null && CategoryColors.TryGetValue(category, out var color))
            {
                return color;
            }
            if (report != null && ReportColors.TryGetValue(report, out color))
            {
                return color;
            }
            return DefaultColor;
        }

        /// <summary>
        /// A realtime colour given by name (red, blue, …) or as #RRGGBB.
        /// </summary>
        public static Color GetRealtimeColor(string realtimeColor)
        {
            if (string.IsNullOrEmpty(realtimeColor))
            {
                return DefaultColor;
            }
            if (RealtimeColors.TryGetValue(realtimeColor, out var color))
            {
                return color;
            }
            // The hex form must be exactly '#' followed by six hex digits: "#1E88E5" parses to
            // 0x1E88E5, and "#FFF" falls through to the default.
            if (realtimeColor[0] == '#' && realtimeColor.Length == 7 &&
                int.TryParse(realtimeColor.Substring(1), System.Globalization.NumberStyles.HexNumber, null, out var rgb))
            {
                // Color.FromArgb(int) takes the top byte as alpha, which is zero for six hex
                // digits; this call forces alpha to 255 so the colour is opaque.
                return Color.FromArgb(255, Color.FromArgb(rgb));
            }
            return DefaultColor;
        }
    }
}
