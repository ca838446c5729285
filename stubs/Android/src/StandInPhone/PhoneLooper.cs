// Stands in for the Android platform: the main looper, which runs callbacks (broadcasts, engine
// callbacks) on the app's main thread.
using System;
using Microsoft.Maui.Dispatching;

namespace StandInPhone
{
    internal static class PhoneLooper
    {
        /// <summary>
        /// Runs the action on the app's main thread (the MAUI app's dispatcher) when an app with a
        /// dispatcher runs, else on the calling thread. A callback that throws is written to the
        /// error output, as the phone's log would show it.
        /// </summary>
        public static void Post(Action action)
        {
            IDispatcher dispatcher = null;
            try
            {
                dispatcher = Microsoft.Maui.Controls.Application.Current?.Dispatcher;
            }
            catch (InvalidOperationException)
            {
            }

            if (dispatcher != null && dispatcher.IsDispatchRequired)
            {
                dispatcher.Dispatch(() => Run(action));
            }
            else
            {
                Run(action);
            }
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Stand-in phone: a callback failed: " + e);
            }
        }
    }
}
