/*
 * Auto-switch members: whether auto is offered, its value, and a change event.
 */
using System;

namespace PluginInterface
{
    public interface IMenuSwitchInterface
    {
        event EventHandler AutoChanged;

        bool HasAuto { get; set; }

        bool AutoValue { get; set; }
    }
}
