// Stands in for MAUI's Android platform layer: the app's main (UI) thread with its looper, and the
// MAUI dispatcher and dispatcher timers on it (DispatcherProvider), plus Essentials' MainThread.
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.Dispatching;

namespace StandInPhone
{
    /// <summary>
    /// One dedicated thread runs queued work in order; awaits on it continue on it (it has its
    /// own SynchronizationContext). Work that throws is written to the error output, as the
    /// phone's log would show it, and the thread carries on.
    /// </summary>
    public sealed class PhoneDispatcher : IDispatcher, IDispatcherProvider
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;
        private long lastWork = Environment.TickCount64;
        private int running;

        private PhoneDispatcher()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "phone main thread" };
            thread.Start();
        }

        /// <summary>The phone's main thread, started on first use and made MAUI's dispatcher.</summary>
        public static PhoneDispatcher Main { get; } = Start();

        public bool IsDispatchRequired => Thread.CurrentThread != thread;

        private static PhoneDispatcher Start()
        {
            var dispatcher = new PhoneDispatcher();
            DispatcherProvider.SetCurrent(dispatcher);
            typeof(Microsoft.Maui.ApplicationModel.MainThread)
                .GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Invoke(null, new object[] { (Func<bool>)(() => !dispatcher.IsDispatchRequired), (Action<Action>)(a => dispatcher.Dispatch(a)) });
            return dispatcher;
        }

        /// <summary>Makes this MAUI's dispatcher again (after something else replaced it).</summary>
        public void MakeCurrent()
        {
            DispatcherProvider.SetCurrent(this);
        }

        public IDispatcher GetForCurrentThread() => this;

        public bool Dispatch(Action action)
        {
            queue.Add(action);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Timer timer = null;
            timer = new Timer(state =>
            {
                timer.Dispose();
                Dispatch(action);
            });
            timer.Change(delay, Timeout.InfiniteTimeSpan);
            return true;
        }

        public IDispatcherTimer CreateTimer() => new PhoneTimer(this);

        /// <summary>Runs the action on the main thread and waits for it; its exception is rethrown.</summary>
        public void Invoke(Action action)
        {
            if (!IsDispatchRequired)
            {
                action();
                return;
            }

            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Dispatch(() =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            done.Task.GetAwaiter().GetResult();
        }

        public T Invoke<T>(Func<T> function)
        {
            T result = default;
            Invoke(() => { result = function(); });
            return result;
        }

        /// <summary>
        /// Waits until the main thread has had nothing to do for the quiet time (work that other
        /// threads hand to it included), or until the longest wait has passed.
        /// </summary>
        public void WaitUntilIdle(int quietMilliseconds = 150, int longestMilliseconds = 3000)
        {
            long end = Environment.TickCount64 + longestMilliseconds;
            while (Environment.TickCount64 < end)
            {
                if (queue.Count == 0 && Volatile.Read(ref running) == 0
                    && Environment.TickCount64 - Interlocked.Read(ref lastWork) >= quietMilliseconds)
                {
                    return;
                }

                Thread.Sleep(20);
            }
        }

        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new PhoneSynchronizationContext(this));
            foreach (Action action in queue.GetConsumingEnumerable())
            {
                Volatile.Write(ref running, 1);
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Stand-in phone: the app's main thread caught: " + e);
                }
                finally
                {
                    Interlocked.Exchange(ref lastWork, Environment.TickCount64);
                    Volatile.Write(ref running, 0);
                }
            }
        }

        private sealed class PhoneSynchronizationContext : SynchronizationContext
        {
            private readonly PhoneDispatcher dispatcher;

            public PhoneSynchronizationContext(PhoneDispatcher dispatcher)
            {
                this.dispatcher = dispatcher;
            }

            public override void Post(SendOrPostCallback d, object state) => dispatcher.Dispatch(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => dispatcher.Invoke(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }

        /// <summary>A dispatcher timer: its ticks run on the main thread.</summary>
        private sealed class PhoneTimer : IDispatcherTimer
        {
            /// <summary>Keeps running timers from being collected.</summary>
            private static readonly ConcurrentDictionary<PhoneTimer, bool> Running = new ConcurrentDictionary<PhoneTimer, bool>();

            private readonly PhoneDispatcher dispatcher;
            private Timer timer;

            public PhoneTimer(PhoneDispatcher dispatcher)
            {
                this.dispatcher = dispatcher;
            }

            public TimeSpan Interval { get; set; }

            public bool IsRepeating { get; set; } = true;

            public bool IsRunning => timer != null;

            public event EventHandler Tick;

            public void Start()
            {
                Stop();
                Running[this] = true;
                Timer started = null;
                started = new Timer(state => dispatcher.Dispatch(() =>
                {
                    if (timer != started)
                    {
                        return;
                    }

                    if (!IsRepeating)
                    {
                        Stop();
                    }

                    Tick?.Invoke(this, EventArgs.Empty);
                }));
                timer = started;
                started.Change(Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
            }

            public void Stop()
            {
                timer?.Dispose();
                timer = null;
                Running.TryRemove(this, out _);
            }
        }
    }
}
