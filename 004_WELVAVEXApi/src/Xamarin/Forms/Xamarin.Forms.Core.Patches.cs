using System;

namespace Xamarin.Forms
{
    public static class DeviceExtension
    {
        /// <summary>
        /// Runs the action on the main thread because it cannot be assured that <see cref="Device.BeginInvokeOnMainThread(Action)"/> does not dead lock.
        /// </summary>
        /// <param name="action"></param>
        public static void BeginInvokeOnMainThreadIfRequired(Action action)
        {
            // Any synchronization context on the calling thread makes the action run inline there;
            // only without one is it queued to the main thread.
            if (System.Threading.SynchronizationContext.Current == null)
            {
                Device.BeginInvokeOnMainThread(action);
            }
            else
            {
                action();
            }
        }
    }
}
