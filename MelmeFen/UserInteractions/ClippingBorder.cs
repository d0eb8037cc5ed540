using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MelmeFen.UserInteractions
{
    /// <summary>
    /// A border that clips its child to its rounded corners, so the child's background does not show past them.
    /// </summary>
    public class ClippingBorder : Border
    {
        private readonly RectangleGeometry _clip = new RectangleGeometry();
        private object _oldClip;

        protected override void OnRender(DrawingContext dc)
        {
            OnApplyChildClip();
            base.OnRender(dc);
        }

        public override UIElement Child
        {
            get => base.Child;
            set
            {
                if (Child == value)
                    return;
                // Restore the old child's own clip.
                Child?.SetValue(ClipProperty, _oldClip);
                _oldClip = value?.ReadLocalValue(ClipProperty);
                base.Child = value;
            }
        }

        protected virtual void OnApplyChildClip()
        {
            var child = Child;
            if (child == null)
                return;
            var inner = new Rect(0, 0,
                Math.Max(0, ActualWidth - BorderThickness.Left - BorderThickness.Right),
                Math.Max(0, ActualHeight - BorderThickness.Top - BorderThickness.Bottom));
            _clip.RadiusX = _clip.RadiusY = Math.Max(0, CornerRadius.TopLeft - BorderThickness.Left * 0.5);
            _clip.Rect = inner;
            child.Clip = _clip;
        }
    }
}
