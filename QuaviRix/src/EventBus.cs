using System;

namespace QuaviRix
{
    /// <summary>
    /// Tells the screens whether a device is chosen, so they show or hide the controls that need
    /// one.
    /// </summary>
    public static class EventBus
    {
        public static event Action<bool> VisibilityChanged;

        public static void ChangeVisibility(bool visible)
        {
            VisibilityChanged?.Invoke(visible);
        }
    }
}
