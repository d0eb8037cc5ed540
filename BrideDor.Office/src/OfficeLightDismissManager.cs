/*
 * Forwards global mouse-down positions to the base light-dismiss logic, subscribing to and
 * starting the shared mouse hook when an element registers and unsubscribing and stopping it
 * before one unregisters.
 */
using PRITENO.UI;
using BrideDor.Rephrase;
using System.Drawing;

namespace BrideDor
{
    public class OfficeLightDismissManager : LightDismissManager
    {
        protected override void OnElementRegistered()
        {
            MouseHookManager.Current.MouseDown += OnMouseDown;
            MouseHookManager.Current.Start();
        }

        protected override void OnElementUnregistering()
        {
            MouseHookManager.Current.MouseDown -= OnMouseDown;
            MouseHookManager.Current.Stop();
        }

        private void OnMouseDown(object? sender, Point cursorPos)
        {
            OnMouseDown(cursorPos);
        }
    }
}
