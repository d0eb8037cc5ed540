/*
 * Start and Stop bracket the delivery of mouse positions through MouseMove events.
 */
using System;
using System.Drawing;

namespace BrideDor.Rephrase;

public interface IMouseListener
{
    void Start();

    void Stop();

    event EventHandler<Point> MouseMove;
}
