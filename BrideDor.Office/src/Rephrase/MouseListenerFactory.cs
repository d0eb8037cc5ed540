/*
 * Hands every caller the one shared MouseHookManager instance instead of a new listener.
 */
namespace BrideDor.Rephrase
{
    internal class MouseListenerFactory : IMouseListenerFactory
    {
        public IMouseListener GetListener()
        {
            return MouseHookManager.Current;
        }
    }
}
