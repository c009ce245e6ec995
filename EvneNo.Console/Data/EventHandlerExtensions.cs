using System;

namespace EvneNo
{
    public static class EventHandlerExtensions
    {
        /// <summary>Raises the event when it has handlers.</summary>
        public static void Call<T>(this EventHandler<T> handler, object sender, T args) where T : EventArgs => handler?.Invoke(sender, args);
    }
}
