/*
 * Runs queued delegate calls one after another on a single consumer loop while any number of
 * threads add to them. Each Enqueue overload wraps the delegate and its arguments in a matching
 * ActionJob, adds it to syncQueue under its lock and pulses. ExecuteQueue waits on that same lock,
 * moves the whole backlog into a local batch and runs the batch outside the lock. Running is set
 * by ExecuteQueueAsync and cleared by Stop, and it decides whether the loop keeps waiting for more
 * work. The FuncJob classes hold a function and a callback for the delegate BeginInvoke/EndInvoke
 * pattern and are not used by the queue itself.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime;

namespace SharpMedia
{
    public class ExecutionQueue
    {
        /// <summary>
        /// Shared between producers and the consumer; every access happens inside lock(syncQueue),
        /// and the same object is the monitor used for Wait and PulseAll.
        /// </summary>
        private Queue<ActionJob> syncQueue = new Queue<ActionJob>();
        public bool Running { get; private set; }

        public ExecutionQueue()
        {
            Running = false;
        }

        /// <summary>
        /// The arguments are stored in the job now, at enqueue time, and passed to function later
        /// on the consumer thread; the other overloads do the same for fewer arguments.
        /// </summary>
        public void Enqueue<T, V, X, Y>(Action<T, V, X, Y> function, T a, V b, X c, Y d)
        {
            lock (syncQueue)
            {
                syncQueue.Enqueue(new ActionJob<T, V, X, Y>(function, a, b, c, d));
                Monitor.PulseAll(syncQueue); // wake up execution thread
            }
        }

        public void Enqueue<T, V, X>(Action<T, V, X> function, T a, V b, X c)
        {
            lock (syncQueue)
            {
                syncQueue.Enqueue(new ActionJob<T, V, X>(function, a, b, c));
                Monitor.PulseAll(syncQueue); // wake up execution thread
            }
        }

        public void Enqueue<T, V>(Action<T,V> function, T a, V b)
        {
            lock (syncQueue)
            {
                syncQueue.Enqueue(new ActionJob<T, V>(function, a, b));
                Monitor.PulseAll(syncQueue); // wake up execution thread
            }
        }

        public void Enqueue<T>(Action<T> function, T a)
        {
            lock (syncQueue)
            {
                syncQueue.Enqueue(new ActionJob<T>(function, a));
                Monitor.PulseAll(syncQueue); // wake up execution thread
            }
        }

        public void Enqueue(Action function)
        {
            lock (syncQueue)
            {
                syncQueue.Enqueue(new ActionJob(function));
                Monitor.PulseAll(syncQueue); // wake up execution thread
            }
        }

        /// <summary>
        /// Each pass takes every job queued so far as one batch and runs it in order of arrival. If
        /// Running is false when this is called, it skips waiting, runs whatever is queued
        /// (possibly nothing) once and returns, so a direct call drains the queue a single time.
        /// </summary>
        public void ExecuteQueue()
        {
            do
            {
                Queue<ActionJob> executeQueue = new Queue<ActionJob>();

                lock (syncQueue)
                {
                    // The while re-checks both conditions after each wake-up, so a pulse from Stop
                    // ends the wait with Running false, and a wake-up with nothing queued leads
                    // back into Wait.
                    while (Running && syncQueue.Count == 0)
                        Monitor.Wait(syncQueue); // Wait pulse - releases lock for others and regains lock after pulse
                    while(syncQueue.Count > 0)
                        executeQueue.Enqueue(syncQueue.Dequeue());
                }

                while (executeQueue.Count > 0)
                // Outside lock so others can queue jobs while we are executing the actual job(s)
                {
                    ActionJob actJob = executeQueue.Dequeue();
                    actJob.Execute();
                }
            } while (Running);
        }

        public void ExecuteQueueAsync()
        {
            // Set before the loop starts so that its first pass waits for work instead of exiting
            // after a single pass.
            Running = true;
            Util.RunAsync(ExecuteQueue);
        }

        /// <summary>
        /// Wakes the consumer out of Wait; it still runs any batch it has already taken before the
        /// loop ends on Running being false.
        /// </summary>
        public void Stop()
        {
            lock (syncQueue)
            {
                Running = false;
                Monitor.PulseAll(syncQueue); // wake up execution thread
            }
        }
    }

    public class FuncJob<T>
    {
        public Func<T> Func
        {
            get;
            protected set;
        }

        public Action<T> Callback
        {
            get;
            protected set;
        }

        public FuncJob(Func<T> func, Action<T> callback)
        {
            Func = func;
            Callback = callback;
        }

        /// <summary>
        /// Reads the job from result.AsyncState, not from this, so the FuncJob must be passed as
        /// the state object to Func.BeginInvoke; EndInvoke then yields the function's return value,
        /// which is handed to Callback.
        /// </summary>
        public void End(IAsyncResult result)
        {
            FuncJob<T> job = (FuncJob<T>)result.AsyncState;
            job.Callback(job.Func.EndInvoke(result));
        }
    }

    public class FuncJob<V,T>
    {
        public Func<V,T> Func
        {
            get;
            protected set;
        }

        public Action<T> Callback
        {
            get;
            protected set;
        }

        public FuncJob(Func<V,T> func, Action<T> callback)
        {
            Func = func;
            Callback = callback;
        }

        public void End(IAsyncResult result)
        {
            FuncJob<V,T> job = (FuncJob<V,T>)result.AsyncState;
            job.Callback(job.Func.EndInvoke(result));
        }
    }


    /// <summary>
    /// Base job for a parameterless Action; Function is typed Delegate so that subclasses can store
    /// their own Action types, and each Execute casts it back to the type its constructor stored.
    /// </summary>
    public class ActionJob
    {
        public Delegate Function
        {
            get;
            protected set;
        }

        public ActionJob(Action action)
        {
            Function = action;
        }


        public virtual void Execute()
        {
            ((Action)Function)();
        }
    }

    public class ActionJob<A> : ActionJob
    {
        public A Arg1
        {
            get;
            set;
        }

        /// <summary>
        /// Passing null to the base constructor and then assigning Function is the pattern every
        /// derived job follows, since each base constructor only accepts its own narrower Action
        /// type.
        /// </summary>
        public ActionJob(Action<A> action, A a) : base(null)
        {
            Arg1 = a;
            Function = action;
        }

        public override void Execute()
        {
            ((Action<A>)Function)(Arg1);
        }
    }

    public class ActionJob<A, B> : ActionJob<A>
    {
        public B Arg2
        {
            get;
            set;
        }

        /// <summary>
        /// Example: new ActionJob&lt;int, string&gt;(f, 1, "x") first runs
        /// ActionJob&lt;int&gt;(null, 1), which sets Arg1 = 1, then sets Arg2 = "x" and Function =
        /// f, so Execute calls f(1, "x").
        /// </summary>
        public ActionJob(Action<A, B> action, A a, B b) : base(null, a)
        {
            Arg2 = b;
            Function = action;
        }

        public override void Execute()
        {
            ((Action<A, B>)Function)(Arg1, Arg2);
        }
    }

    public class ActionJob<A, B, C> : ActionJob<A, B>
    {
        public C Arg3
        {
            get;
            set;
        }

        public ActionJob(Action<A, B, C> action, A a, B b, C c) : base(null, a, b)
        {
            Function = action;
            Arg3 = c;
        }

        public override void Execute()
        {
            ((Action<A, B, C>)Function)(Arg1, Arg2, Arg3);
        }
    }

    public class ActionJob<A, B, C, D> : ActionJob<A, B, C>
    {
        public D Arg4
        {
            get;
            set;
        }

        public ActionJob(Action<A, B, C, D> action, A a, B b, C c, D d) : base(null, a, b, c)
        {
            Function = action;
            Arg4 = d;
        }

        public override void Execute()
        {
            ((Action<A, B, C, D>)Function)(Arg1, Arg2, Arg3, Arg4);
        }
    }
}
