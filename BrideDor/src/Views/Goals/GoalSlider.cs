/*
 * Extends a slider to also draw a target band between SelectionStart and SelectionEnd. The
 * template's PART_Track and TargetArea element are looked up when the template is applied. The
 * band's width and Canvas.Left are recomputed after every arrange and whenever the value or either
 * selection end changes, mapping slider values to pixels along the track.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace BrideDor.Views.Goals
{
    public class GoalSlider : Slider
    {
        static GoalSlider()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GoalSlider), new FrameworkPropertyMetadata(typeof(GoalSlider)));
            // These callbacks make the band move whenever either selection end changes.
            SelectionStartProperty.OverrideMetadata(typeof(GoalSlider), new FrameworkPropertyMetadata(OnSelectionStartChanged));
            SelectionEndProperty.OverrideMetadata(typeof(GoalSlider), new FrameworkPropertyMetadata(OnSelectionEndChanged));
        }

        private Track Track { get; set; }

        private FrameworkElement TargetArea { get; set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Track = GetTemplateChild("PART_Track") as Track;
            TargetArea = GetTemplateChild("TargetArea") as FrameworkElement;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var result = base.ArrangeOverride(finalSize);
                        
            // update thumb positions after arrange
            UpdateTargetAreaPositionAndSize();

            return result;
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);

            UpdateTargetAreaPositionAndSize();
        }

        private static void OnSelectionStartChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var slider = (GoalSlider)d;
            slider.UpdateTargetAreaPositionAndSize();
        }

        private static void OnSelectionEndChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var slider = (GoalSlider)d;
            slider.UpdateTargetAreaPositionAndSize();
        }

        private void UpdateTargetAreaPositionAndSize()
        {
            // Before the template parts exist, or while the selection is inverted, the band is
            // left as it was.
            if (Track == null || TargetArea == null || SelectionEnd < SelectionStart)
            {
                return;
            }

            var trackSize = Track.RenderSize;
            var thumbSize = (Track.Thumb?.RenderSize).GetValueOrDefault();
            double range = Maximum - Minimum;
            // Pixels per unit over the distance the thumb's centre can travel, and a zero range
            // gives zero scale. Example: Minimum 0, Maximum 100, a track 220 wide and a thumb 20
            // wide give 200 / 100 = 2.
            double scale =  range != 0 ? Math.Max(0, (trackSize.Width - thumbSize.Width) / range) : 0;
            double width = (SelectionEnd - SelectionStart) * scale;
            // The band starts half a thumb in, where the thumb's centre sits at Minimum. With the
            // numbers above, a selection from 40 to 60 gives width 40 and left 10 + 40 × 2 = 90.
            double left = thumbSize.Width * 0.5 + Math.Max(SelectionStart - Minimum, 0)  * scale;

            // Narrow bands are widened to half a thumb around their centre; a selection from 50 to
            // 50 gives width 10 and left 110 - 5 = 105.
            var minWidth = thumbSize.Width / 2;
            if (width < minWidth)
            {
                left -= (minWidth - width) / 2;
                width = minWidth;
            }
            // The band is then kept at least half a thumb from either end of the track by shifting
            // it, without changing its width.
            var halfThumb = thumbSize.Width / 2;
            if (left < halfThumb)
            {
                left = halfThumb;
            } else if (left + width + halfThumb > trackSize.Width)
            {
                left = trackSize.Width - width - halfThumb;
            }

            TargetArea.Width = width;
            // Canvas.Left only takes effect if TargetArea sits in a Canvas in the template.
            Canvas.SetLeft(TargetArea, left);
        }
    }
}
