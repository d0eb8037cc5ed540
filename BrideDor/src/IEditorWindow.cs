/*
 * Exposes an editor window's active state and raises events as it changes.
 */
using System;

namespace BrideDor;

public interface IEditorWindow
{
    bool Active { get; }

    event EventHandler Activated;

    event EventHandler Deactivated;
}
