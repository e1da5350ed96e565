using System;

namespace Telvonex.MediaStreaming
{
    /// <summary>
    /// A thread that opens a source, pumps what it reads through a chain of filters and closes
    /// the source again. Any error ends the thread: ErrorOccurred is raised with it, then
    /// Stopped. Stopped is raised once for each Start, also when the thread ends by itself.
    /// </summary>
    public interface IFilterThread
    {
        event EventHandler Started;

        event EventHandler Stopped;

        event EventHandler<FilterThreadErrorEventArgs> ErrorOccurred;

        string ThreadName { get; set; }

        bool IsRunning { get; }

        void Start();

        /// <summary>
        /// Ends the streaming in an orderly way and waits until the thread has ended (it does
        /// not wait when called from the thread itself, e.g. from one of its events).
        /// </summary>
        void Stop();
    }

    public class FilterThreadErrorEventArgs : EventArgs
    {
        public FilterThreadErrorEventArgs(Exception error)
        {
            Error = error;
        }

        public Exception Error { get; }
    }
}
