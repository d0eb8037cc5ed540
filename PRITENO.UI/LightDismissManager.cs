using System;
using System.Windows;

namespace PRITENO.UI;

public class LightDismissEventArgs : EventArgs
{
}

public interface ILightDismissManager
{
    event EventHandler<LightDismissEventArgs> LightDismiss;

    void RegisterElement(UIElement element);

    void UnregisterElement();
}

/// <summary>
/// Watches one element at a time and raises LightDismiss when the mouse goes down outside it. A
/// derived class hooks the mouse while an element is registered and reports presses through
/// OnMouseDown.
/// </summary>
public class LightDismissManager : ILightDismissManager
{
    public event EventHandler<LightDismissEventArgs> LightDismiss;

    protected UIElement Element { get; private set; }

    public void RegisterElement(UIElement element)
    {
        if (element == null)
            throw new ArgumentNullException(nameof(element));

        UnregisterElement();
        Element = element;
        OnElementRegistered();
    }

    public void UnregisterElement()
    {
        if (Element == null)
            return;

        OnElementUnregistering();
        Element = null;
    }

    protected virtual void OnElementRegistered()
    {
    }

    protected virtual void OnElementUnregistering()
    {
    }

    /// <summary>
    /// Takes the pressed point in screen pixels.
    /// </summary>
    protected void OnMouseDown(System.Drawing.Point cursorPos)
    {
        var element = Element;
        if (element == null || PresentationSource.FromVisual(element) == null)
            return;

        var local = element.PointFromScreen(new Point(cursorPos.X, cursorPos.Y));
        if (!new Rect(element.RenderSize).Contains(local))
            LightDismiss?.Invoke(this, new LightDismissEventArgs());
    }
}
