/*
 * Hands out a mouse listener, keeping callers independent of its implementation.
 */
namespace BrideDor.Rephrase;

public interface IMouseListenerFactory
{
    IMouseListener GetListener();
}
