// Stand-in for the phone's main-thread dispatcher: work sent to the main thread runs at once on
// the caller's thread, and delayed work runs on the thread pool after its delay.
using Microsoft.Maui.Dispatching;

namespace Device
{
    public sealed class DeviceDispatcher : IDispatcher, IDispatcherProvider
    {
        public static readonly DeviceDispatcher Instance = new();

        /// <summary>Makes this the dispatcher of every thread; call it before anything binds.</summary>
        public static void Install() => DispatcherProvider.SetCurrent(Instance);

        public bool IsDispatchRequired => false;

        public IDispatcher? GetForCurrentThread() => this;

        public bool Dispatch(Action action)
        {
            action();
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => action());
            return true;
        }

        public IDispatcherTimer CreateTimer() => new DeviceTimer();

        private sealed class DeviceTimer : IDispatcherTimer
        {
            private Timer? timer;

            public TimeSpan Interval { get; set; }

            public bool IsRepeating { get; set; } = true;

            public bool IsRunning => timer != null;

            public event EventHandler? Tick;

            public void Start()
            {
                Stop();
                timer = new Timer(_ =>
                {
                    if (!IsRepeating)
                        Stop();
                    Tick?.Invoke(this, EventArgs.Empty);
                }, null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
            }

            public void Stop()
            {
                timer?.Dispose();
                timer = null;
            }
        }
    }
}
