/*
 * Turns System.Drawing colours from the view models into WPF brushes. Each subclass sets the brush
 * opacity: fully opaque for text and 0.05 for faint background tints. Each converter instance
 * caches one frozen brush per colour. Because the brushes are shared through the static Instance
 * singletons, repeated bindings of the same colour reuse a single brush.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Data;
using WinColor = System.Windows.Media.Color;

namespace BrideDor.Views.Real_time
{
    public abstract class RealtimeColorConverter : IValueConverter
    {
        /// <summary>
        /// Keyed by the full ARGB colour, so colours that differ only in alpha get separate
        /// brushes.
        /// </summary>
        private readonly Dictionary<Color, System.Windows.Media.SolidColorBrush> _cache = 
            new Dictionary<Color, System.Windows.Media.SolidColorBrush>();

        protected abstract double Opacity { get; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is System.Drawing.Color color)
            {
                if (!_cache.TryGetValue(color, out var brush))
                {
                    brush = new System.Windows.Media.SolidColorBrush(
                        WinColor.FromArgb(color.A, color.R, color.G, color.B));
                    brush.Opacity = Opacity;
                    // Freezing makes the cached brush read-only, which is what lets one brush be
                    // shared by every binding that asks for the same colour.
                    brush.Freeze();
                    _cache[color] = brush;
                }

                return brush;
            }
            else
            {
                // Any value that is not a System.Drawing.Color, including null, gives no brush.
                return null;
            }
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class RealtimeForegroundConverter : RealtimeColorConverter
    {
        protected override double Opacity => 1.0;

        public static RealtimeForegroundConverter Instance { get; } = new RealtimeForegroundConverter();
    }

    public class RealtimeBackgroundConverter : RealtimeColorConverter
    {
        protected override double Opacity => 0.05;
        
        public static RealtimeBackgroundConverter Instance { get; } = new RealtimeBackgroundConverter();
    }
}
