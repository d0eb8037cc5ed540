/*
 * Layout decorator that caps its child at ChildDesiredWidth and ChildDesiredHeight; a value of
 * zero or below means no cap on that axis. Measure narrows the constraint to the cap and then
 * reports at least the capped size, so the decorator claims the full capped space even for a
 * smaller child. Arrange gives the child the same capped box at the top-left corner.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BrideDor.Views.Controls
{
    public class SizeLimiter : Decorator
    {
        public static readonly DependencyProperty ChildDesiredWidthProperty = DependencyProperty.Register(
            nameof(ChildDesiredWidth), typeof(double), typeof(SizeLimiter),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        public static readonly DependencyProperty ChildDesiredHeightProperty = DependencyProperty.Register(
            nameof(ChildDesiredHeight), typeof(double), typeof(SizeLimiter),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        public double ChildDesiredWidth
        {
            get => (double)GetValue(ChildDesiredWidthProperty);
            set => SetValue(ChildDesiredWidthProperty, value);
        }

        public double ChildDesiredHeight
        {
            get => (double)GetValue(ChildDesiredHeightProperty);
            set => SetValue(ChildDesiredHeightProperty, value);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            if (Child is { } child)
            {
                var childDesiredWidth = ChildDesiredWidth;

                if (childDesiredWidth > 0)
                {
                    // With 500 available and a cap of 300, the child is measured at 300. An
                    // infinite width also becomes 300, while 200 available stays 200.
                    constraint.Width = Math.Min(constraint.Width, childDesiredWidth);
                }

                var childDesiredHeight = ChildDesiredHeight;

                if (childDesiredHeight > 0)
                {
                    constraint.Height = Math.Min(constraint.Height, childDesiredHeight);
                }

                child.Measure(constraint);

                var desiredSize = child.DesiredSize;

                if (childDesiredWidth > 0)
                {
                    // A child that wants only 120 of a 300 cap still reports 300. The Max keeps
                    // the child's own width if it reports more than the constraint.
                    desiredSize.Width = Math.Max(desiredSize.Width, constraint.Width);
                }

                if (childDesiredHeight > 0)
                {
                    desiredSize.Height = Math.Max(desiredSize.Height, constraint.Height);
                }

                return desiredSize;
            }
            else
            {
                return new Size();
            }
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            if (Child is { } child)
            {
                var arrangeRect = arrangeSize;
                var childDesiredWidth = ChildDesiredWidth;

                if (childDesiredWidth > 0)
                {
                    arrangeRect.Width = Math.Min(arrangeSize.Width, childDesiredWidth);
                }

                var childDesiredHeight = ChildDesiredHeight;

                if (childDesiredHeight > 0)
                {
                    arrangeRect.Height = Math.Min(arrangeSize.Height, childDesiredHeight);
                }

                // The rect starts at (0,0), so space beyond the cap stays empty on the right and
                // bottom, while the decorator itself still returns the full arrangeSize.
                child.Arrange(new Rect(arrangeRect));
            }

            return arrangeSize;
        }
    }
}
