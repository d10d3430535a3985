using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Navigation;
using Phone;

namespace Fusion.MobileHealthFund.Host
{
    /// <summary>
    /// The phone's main thread: one thread runs the view models' work and continuations, and counts
    /// the async operations (async void commands and view events) still running, so the host can
    /// wait until the app has finished reacting to an input or is waiting for the user.
    /// </summary>
    public class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Thread _thread;
        int _operations;
        int _busy;

        public UiThread()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in _queue.GetConsumingEnumerable())
            {
                Interlocked.Increment(ref _busy);
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    PhoneConsole.Show("app error: " + e);
                }
                finally
                {
                    Interlocked.Decrement(ref _busy);
                }
            }
        }

        public override void Post(SendOrPostCallback d, object state) => _queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == _thread)
            {
                d(state);
                return;
            }
            Invoke(() => d(state)).GetAwaiter().GetResult();
        }

        public override void OperationStarted() => Interlocked.Increment(ref _operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref _operations);

        /// <summary>Runs an action on the main thread as one counted operation.</summary>
        public void Run(Action action)
        {
            OperationStarted();
            Post(_ =>
            {
                try { action(); }
                finally { OperationCompleted(); }
            }, null);
        }

        /// <summary>Runs a function on the main thread and returns its result.</summary>
        public Task<T> Invoke<T>(Func<Task<T>> function)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Run(async () =>
            {
                try { done.SetResult(await function()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task;
        }

        public Task Invoke(Action action) => Invoke<bool>(() => { action(); return Task.FromResult(true); });

        /// <summary>Runs an async function on the main thread as one counted operation.</summary>
        public void Run(Func<Task> function) => Run(() => { _ = Track(function); });

        async Task Track(Func<Task> function)
        {
            OperationStarted();
            try { await function(); }
            catch (Exception e) { PhoneConsole.Show("app error: " + e); }
            finally { OperationCompleted(); }
        }

        /// <summary>
        /// True when no work is queued or running and every operation still open is one waiting for
        /// the user: a prompt on the phone, or a screen whose result a navigation awaits.
        /// </summary>
        public bool IsIdle => _queue.Count == 0 && Volatile.Read(ref _busy) == 0
            && Volatile.Read(ref _operations) <= (PhoneConsole.Waiting ? 1 : 0) + MvxNavigationService.PendingResults;

        /// <summary>Waits until the app is idle (seen three times in a row), or the timeout passes.</summary>
        public void WaitUntilIdle(int timeoutMilliseconds = 60000)
        {
            var clock = Stopwatch.StartNew();
            var seen = 0;
            while (seen < 3 && clock.ElapsedMilliseconds < timeoutMilliseconds)
            {
                Thread.Sleep(20);
                seen = IsIdle ? seen + 1 : 0;
            }
        }
    }
}
