/*
 * Holds a server message as read from JSON and wraps it in a read-only object that exposes the id
 * and HTML used for display and tracking; the payload is reached only through Message.
 */
using GalaSoft.MvvmLight;
using Newtonsoft.Json;

namespace BrideDor.InApp;

public record InAppMessage
{
    public string MessageId { get; set; }
    public string Html { get; set; }
    public string Payload { get; set; }
}

public class InAppMessageInfo : ObservableObject
{
    public InAppMessageInfo(InAppMessage message)
    {
        Message = message ?? throw new System.ArgumentNullException(nameof(message));
    }

    public InAppMessage Message { get; }

    public string MessageId => Message.MessageId;

    public string Html => Message.Html;
}
