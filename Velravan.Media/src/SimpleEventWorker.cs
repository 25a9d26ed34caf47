/*
 * Runs queued callbacks one at a time, in the order they were queued, on a single background
 * thread. Enqueue adds a job under the queue lock, pulses waiters and starts the thread when none
 * is alive. ProcessQueue waits on that same lock until a job is there, dequeues it, then runs it
 * outside the lock, so callers of Enqueue are not held up by a long job.
 */
using System.Collections.Generic;
using System.Threading;

namespace Velravan.Media
{
    public class SimpleEventWorker
    {
        private Thread worker;
        private class Job
        {
            public WaitCallback Method { get; set; }
            public object Payload { get; set; }

            public Job(WaitCallback method, object payload)
            {
                this.Method = method;
                this.Payload = payload;
            }
        }

        public void Enqueue(WaitCallback handler, object payload)
        {
            lock (queue)
            {
                queue.Enqueue(new Job(handler, payload));
                Monitor.PulseAll(queue);
                // Restarts the worker if it was never started or has stopped; under the lock, so
                // two callers never start two workers.
                StartThread();
            }
        }

        private void ProcessQueue()
        {
            while (true)
            {
                Job job;
                lock (queue)
                {
                    while (queue.Count == 0)
                    {
                        Monitor.Wait(queue);
                    }

                    job = queue.Dequeue();
                }
                // process job
                job.Method(job.Payload);
            }
        }

        public ThreadState State
        {
            get
            {
                // A worker that was never started or was killed reports Stopped.
                if (worker == null) return ThreadState.Stopped;
                return worker.ThreadState;
            }
        }

        private void StartThread()
        {
            if (this.worker == null || this.worker.ThreadState == ThreadState.Stopped)
            {
                worker = new Thread(ProcessQueue);
                // As a background thread, a worker blocked in Monitor.Wait does not keep the
                // process alive.
                worker.IsBackground = true;
                worker.Start();
            }
        }

        ~SimpleEventWorker()
        {
            Kill();
        }

        public void Kill()
        {
            if (worker != null)
            {
                worker.Abort();
            }

            // Jobs still queued are kept; the next Enqueue starts a fresh thread that runs them.
            worker = null;
        }

        private Queue<Job> queue = new Queue<Job>();
    }
}
