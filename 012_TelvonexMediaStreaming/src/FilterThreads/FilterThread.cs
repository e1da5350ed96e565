/*
 * Runs a source and an output on a dedicated background thread. Start checks the setup and starts
 * the thread. Run opens the source, starts the output, raises Started and hands over to the
 * subclass's Pump; it then stops the output, closes the source, and raises ErrorOccurred and
 * Stopped. Stop sets stopRequested, ends the source's streaming to release a blocked read, and
 * joins the thread. The thread field, guarded by syncRoot, is what marks the filter thread as
 * running.
 */
using System;
using System.Threading;
using Telvonex.Core.Logging;

namespace Telvonex.MediaStreaming
{
    /// <summary>
    /// What the filter threads share: the thread, its events, and the opening and closing of
    /// the source and the output around the pumping that a subclass does.
    /// </summary>
    public abstract class FilterThread : IFilterThread
    {
        private readonly ILog log = Log.Create();
        private readonly ThreadPriority priority;
        private readonly object syncRoot = new object();
        private Thread thread;
        private volatile bool stopRequested;

        protected FilterThread(ThreadPriority priority)
        {
            this.priority = priority;
            // Empty handlers let the events be raised without checking for null.
            Started += delegate { };
            Stopped += delegate { };
            ErrorOccurred += delegate { };
        }

        public event EventHandler Started;

        public event EventHandler Stopped;

        public event EventHandler<FilterThreadErrorEventArgs> ErrorOccurred;

        public ISourceFilter Source { get; set; }

        public string ThreadName { get; set; }

        public bool IsRunning
        {
            get
            {
                lock (syncRoot)
                {
                    return thread != null;
                }
            }
        }

        protected bool StopRequested => stopRequested;

        public void Start()
        {
            lock (syncRoot)
            {
                if (thread != null)
                {
                    throw new InvalidOperationException("The filter thread is already running.");
                }

                if (Source == null || !HasChain)
                {
                    throw new InvalidOperationException("Source, input and output must be set before the filter thread starts.");
                }

                // Cleared so that a filter thread can start again after an earlier stop.
                stopRequested = false;
                thread = new Thread(Run) { IsBackground = true, Priority = priority, Name = ThreadName };
                thread.Start();
            }
        }

        public void Stop()
        {
            Thread running;
            lock (syncRoot)
            {
                running = thread;
                // Only the first Stop of a run goes on; a later one returns without waiting for
                // the thread.
                if (running == null || stopRequested)
                {
                    return;
                }

                stopRequested = true;
            }

            // The lock is released before ending the source and joining, because Run takes it at
            // its end to clear the thread.
            log.Debug("Stopping {0}", ThreadName);
            try
            {
                // Ends a read that waits for data, e.g. by closing the connection.
                Source.EndStreaming();
            }
            catch (Exception e)
            {
                log.Warn("Could not end streaming of {0}: {1}", ThreadName, e.Message);
            }

            // A thread cannot join itself: a Stop from a Stopped or ErrorOccurred handler on this
            // thread would block forever.
            if (running != Thread.CurrentThread)
            {
                running.Join();
            }
        }

        protected abstract bool HasChain { get; }

        protected abstract void StartOutput();

        protected abstract void StopOutput();

        /// <summary>
        /// Moves data from the input to the output until the input ends or a stop is requested.
        /// </summary>
        protected abstract void Pump();

        private void Run()
        {
            Exception error = null;
            var outputStarted = false;
            try
            {
                Source.Start();
                StartOutput();
                // Set only after StartOutput succeeds, so StopOutput is called only for an output
                // that has started.
                outputStarted = true;
                Started(this, EventArgs.Empty);
                Pump();
            }
            catch (Exception e)
            {
                // An exception after a requested stop, such as a read failing on the connection
                // that Stop closed, is expected and is not reported.
                if (stopRequested)
                {
                    log.Debug("{0} ended while stopping: {1}", ThreadName, e.Message);
                }
                else
                {
                    log.Warn("{0} failed: {1}", ThreadName, e);
                    error = e;
                }
            }

            if (outputStarted)
            {
                try
                {
                    StopOutput();
                }
                catch (Exception e)
                {
                    log.Warn("Could not stop the output of {0}: {1}", ThreadName, e);
                    // Keeps the first error, so a failure in Pump outranks a failure in
                    // StopOutput.
                    error = error ?? e;
                }
            }

            try
            {
                // A failed run aborts the source; a clean or stopped run ends its streaming
                // normally.
                if (error != null)
                {
                    Source.AbortStreaming();
                }
                else
                {
                    Source.EndStreaming();
                }
            }
            catch (Exception e)
            {
                log.Warn("Could not close the source of {0}: {1}", ThreadName, e.Message);
            }

            if (error != null)
            {
                ErrorOccurred(this, new FilterThreadErrorEventArgs(error));
            }

            lock (syncRoot)
            {
                // Cleared before Stopped is raised, so handlers see IsRunning as false and may
                // call Start again.
                thread = null;
            }

            Stopped(this, EventArgs.Empty);
        }
    }
}
