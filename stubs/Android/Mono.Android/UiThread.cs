// Stand-in for the phone's main (UI) thread and its message queue: the one thread on which Android runs
// lifecycle calls, view events, Handler/Looper.MainLooper posts, broadcasts and await continuations.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace AndroidStandIn
{
    internal sealed class UiThread
    {
        private sealed class Entry
        {
            public long DueMs;
            public Action Work;
            public object Token;
            public bool System;
        }

        private readonly object _lock = new object();
        private readonly List<Entry> _queue = new List<Entry>();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private readonly Thread _thread;
        private bool _running;
        private bool _stopped;

        public readonly Android.OS.Looper Looper;

        public UiThread()
        {
            Looper = new Android.OS.Looper(this);
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == _thread;

        public long NowMs => _clock.ElapsedMilliseconds;

        /// <summary>Queues work; system work (activity starts, broadcasts of a running discovery) is what Settle waits for.</summary>
        public void Post(Action work, long delayMs = 0, object token = null, bool system = false)
        {
            lock (_lock)
            {
                // After Stop, Post drops the work without telling the caller, whereas Android's
                // Handler.post returns false once its looper has quit.
                if (_stopped)
                {
                    return;
                }
                var e = new Entry { DueMs = NowMs + Math.Max(0, delayMs), Work = work, Token = token, System = system };
                int i = _queue.Count;
                while (i > 0 && _queue[i - 1].DueMs > e.DueMs)
                {
                    i--;
                }
                _queue.Insert(i, e);
                Monitor.PulseAll(_lock);
            }
        }

        public void Remove(object token)
        {
            if (token == null)
            {
                return;
            }
            lock (_lock)
            {
                _queue.RemoveAll(e => ReferenceEquals(e.Token, token));
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                _stopped = true;
                _queue.Clear();
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>Runs f on this thread and waits for it; exceptions come back to the caller.</summary>
        public T Invoke<T>(Func<T> f)
        {
            if (IsCurrent)
            {
                return f();
            }
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try
                    {
                        result = f();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                if (!done.Wait(TimeSpan.FromSeconds(30)))
                {
                    throw new TimeoutException("The UI thread did not run the work within 30 s.");
                }
            }
            if (error != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            }
            return result;
        }

        /// <summary>True while work is running, due now, or system work is pending at any time.</summary>
        public bool Busy
        {
            get
            {
                lock (_lock)
                {
                    if (_running)
                    {
                        return true;
                    }
                    long now = NowMs;
                    foreach (var e in _queue)
                    {
                        if (e.DueMs <= now || e.System)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
        }

        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext(this));
            while (true)
            {
                Entry next;
                lock (_lock)
                {
                    while (true)
                    {
                        if (_stopped)
                        {
                            return;
                        }
                        if (_queue.Count > 0)
                        {
                            long wait = _queue[0].DueMs - NowMs;
                            if (wait <= 0)
                            {
                                break;
                            }
                            Monitor.Wait(_lock, (int)Math.Min(wait, int.MaxValue));
                        }
                        else
                        {
                            Monitor.Wait(_lock);
                        }
                    }
                    next = _queue[0];
                    _queue.RemoveAt(0);
                    _running = true;
                }
                try
                {
                    next.Work();
                }
                catch (Exception ex)
                {
                    // An exception from queued work goes to Phone.ReportCrash and the loop goes on
                    // with the next entry, whereas on Android an uncaught exception on the main
                    // thread ends the app's process.
                    Phone.ReportCrash(ex);
                }
                finally
                {
                    lock (_lock)
                    {
                        _running = false;
                    }
                }
            }
        }
    }

    internal sealed class UiSynchronizationContext : SynchronizationContext
    {
        private readonly UiThread _ui;

        public UiSynchronizationContext(UiThread ui)
        {
            _ui = ui;
        }

        public override void Post(SendOrPostCallback d, object state) => _ui.Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => _ui.Invoke(() => { d(state); return 0; });

        public override SynchronizationContext CreateCopy() => this;
    }
}
