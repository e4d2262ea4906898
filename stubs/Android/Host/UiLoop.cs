// Stand-in for Android's main Looper: the app's one UI thread with its message queue, as the
// SynchronizationContext that await returns to. Internal machinery of the device.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.Host
{
    internal sealed class UiLoop : SynchronizationContext
    {
        internal static UiLoop Main { get; private set; }

        readonly object _lock = new object();
        readonly Queue<(SendOrPostCallback cb, object state)> _queue = new Queue<(SendOrPostCallback, object)>();
        int _asyncOps;
        readonly Thread _thread;

        /// <summary>Called when posted work throws: on a phone the app would crash.</summary>
        internal Action<Exception> OnCrash;
        /// <summary>Runs a layout pass over the visible windows; returns true if it did anything.</summary>
        internal Func<bool> Layout;
        /// <summary>True while the app waits for the person (scanner open): pending async work then does not count as busy.</summary>
        internal Func<bool> WaitingForUser;

        UiLoop() { _thread = Thread.CurrentThread; }

        /// <summary>Makes the calling thread the UI thread.</summary>
        internal static UiLoop Install()
        {
            Main = new UiLoop();
            SetSynchronizationContext(Main);
            HttpTracker.Start();
            return Main;
        }

        internal bool IsUiThread => Thread.CurrentThread == _thread;
        internal int PendingAsyncOperations => Volatile.Read(ref _asyncOps);

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (_lock) { _queue.Enqueue((d, state)); Monitor.PulseAll(_lock); }
        }

        internal void Post(Action action) => Post(_ => action(), null);

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsUiThread) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Exception error = null;
            Post(_ => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } }, null);
            done.Wait();
            if (error != null) throw error;
        }

        public override SynchronizationContext CreateCopy() => this;
        public override void OperationStarted() => Interlocked.Increment(ref _asyncOps);
        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref _asyncOps);
            lock (_lock) Monitor.PulseAll(_lock);
        }

        bool TryTake(out (SendOrPostCallback cb, object state) item)
        {
            lock (_lock)
            {
                if (_queue.Count > 0) { item = _queue.Dequeue(); return true; }
                item = default;
                return false;
            }
        }

        /// <summary>Runs one posted item, reporting a crash instead of dying.</summary>
        void Run((SendOrPostCallback cb, object state) item)
        {
            try { item.cb(item.state); }
            catch (Exception e) { OnCrash?.Invoke(e); }
        }

        bool Busy()
        {
            lock (_lock)
            {
                if (_queue.Count > 0) return true;
            }
            if (HttpTracker.InFlight > 0) return true;
            if (PendingAsyncOperations > 0 && !(WaitingForUser?.Invoke() ?? false)) return true;
            return false;
        }

        /// <summary>
        /// Runs the queue until the app is idle: nothing posted, no async void
        /// method still running and no HTTP request in flight, for a short settle time in a row.
        /// Returns false if the timeout passed first.
        /// </summary>
        internal bool RunUntilIdle(TimeSpan timeout)
        {
            var deadline = Stopwatch.StartNew();
            var quiet = Stopwatch.StartNew();
            while (true)
            {
                if (TryTake(out var item)) { Run(item); quiet.Restart(); continue; }
                bool laidOut = false;
                try { laidOut = Layout?.Invoke() ?? false; }
                catch (Exception e) { OnCrash?.Invoke(e); }
                if (laidOut) { quiet.Restart(); continue; }
                if (!Busy())
                {
                    if (quiet.ElapsedMilliseconds >= 40) return true;
                }
                else quiet.Restart();
                if (deadline.Elapsed > timeout) return false;
                lock (_lock)
                {
                    if (_queue.Count == 0) Monitor.Wait(_lock, 10);
                }
            }
        }
    }

    /// <summary>Counts HttpClient requests in flight through the HttpHandlerDiagnosticListener events.</summary>
    internal sealed class HttpTracker : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static int s_inFlight;
        static IDisposable s_subscription;
        static readonly List<IDisposable> s_listeners = new List<IDisposable>();
        internal static int InFlight => Volatile.Read(ref s_inFlight);

        internal static void Start()
        {
            if (s_subscription == null)
                s_subscription = DiagnosticListener.AllListeners.Subscribe(new HttpTracker());
        }

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                lock (s_listeners) s_listeners.Add(listener.Subscribe(this, (name, a, b) => true));
        }

        public void OnNext(KeyValuePair<string, object> evt)
        {
            if (evt.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref s_inFlight);
            else if (evt.Key == "System.Net.Http.HttpRequestOut.Stop")
            {
                Interlocked.Decrement(ref s_inFlight);
                UiLoop.Main?.Post(() => { });
            }
        }

        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }
}
