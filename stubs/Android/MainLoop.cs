// Stand-in for Android's main thread (Looper and Handler): one thread with a SynchronizationContext.
// WebClient completions, await continuations, posts and fragment transactions all run on it.
using System;
using System.Collections.Generic;
using System.Threading;

namespace StandIn
{
    public sealed class MainLoop : SynchronizationContext
    {
        readonly Queue<Action> queue = new Queue<Action>();
        readonly List<(DateTime due, Action action)> timers = new List<(DateTime, Action)>();
        readonly Thread thread;
        int operations;
        bool busy;

        public MainLoop()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsLoopThread => Thread.CurrentThread == thread;

        public void Enqueue(Action action)
        {
            lock (queue) { queue.Enqueue(action); Monitor.PulseAll(queue); }
        }

        public void PostDelayed(Action action, long delayMillis)
        {
            lock (queue) { timers.Add((DateTime.UtcNow.AddMilliseconds(delayMillis), action)); Monitor.PulseAll(queue); }
        }

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsLoopThread) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Enqueue(() => { try { d(state); } finally { done.Set(); } });
            done.Wait();
        }

        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        /// <summary>Runs the action on the loop and waits for it; an exception in it ends the app.</summary>
        public void Invoke(Action action) => Send(_ => action(), null);

        /// <summary>Waits until nothing is queued and no operation is outstanding, at most the bound.</summary>
        public bool WaitIdle(TimeSpan bound, Func<bool> waitingForUser)
        {
            var end = DateTime.UtcNow + bound;
            int quiet = 0;
            while (DateTime.UtcNow < end)
            {
                bool idle;
                lock (queue) idle = queue.Count == 0 && !busy && (Volatile.Read(ref operations) == 0 || waitingForUser());
                quiet = idle ? quiet + 1 : 0;
                if (quiet >= 3) return true;
                Thread.Sleep(10);
            }
            return false;
        }

        void Run()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Action next = null;
                lock (queue)
                {
                    busy = false;
                    var now = DateTime.UtcNow;
                    int due = timers.FindIndex(t => t.due <= now);
                    if (due >= 0) { next = timers[due].action; timers.RemoveAt(due); }
                    else if (queue.Count > 0) next = queue.Dequeue();
                    else { Monitor.Wait(queue, 20); continue; }
                    busy = true;
                }
                // An exception thrown by a queued action goes to Device.Crash and the loop keeps
                // taking work, whereas on Android an uncaught exception on the main thread ends
                // the app's process.
                try { next(); }
                catch (Exception e) { Device.Crash(e); }
            }
        }
    }
}
