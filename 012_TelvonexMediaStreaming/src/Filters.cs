using System;

namespace Telvonex.MediaStreaming
{
    /// <summary>
    /// A part of a filter chain that is started before media passes through it.
    /// </summary>
    public interface IBaseFilter
    {
        void Start();
    }

    /// <summary>
    /// The start of a chain: a connection or file that the filter thread opens with Start and
    /// closes with EndStreaming (orderly, e.g. an RTSP TEARDOWN) or AbortStreaming (after an
    /// error).
    /// </summary>
    public interface ISourceFilter : IBaseFilter, IDisposable
    {
        void EndStreaming();

        void AbortStreaming();
    }

    /// <summary>
    /// Gives media frames one at a time; null when there is nothing more to read.
    /// </summary>
    public interface IMediaFrameReadFilter
    {
        MediaFrame Read();
    }

    /// <summary>
    /// Takes media frames: started before the first Write, stopped after the last.
    /// </summary>
    public interface IMediaFrameWriteFilter : IBaseFilter
    {
        void Stop();

        void Write(MediaFrame mediaFrame);
    }

    public interface IFlushableMediaFrameWriteFilter : IMediaFrameWriteFilter
    {
        void Flush();
    }

    /// <summary>
    /// Gives the bytes of a stream; returns 0 at its end.
    /// </summary>
    public interface IByteReadFilter
    {
        int Read(byte[] buffer, int offset, int count);
    }

    /// <summary>
    /// Takes the bytes of a stream: started before the first Write, stopped after the last.
    /// </summary>
    public interface IByteWriteFilter : IBaseFilter
    {
        void Stop();

        void Write(byte[] buffer, int offset, int count);
    }
}
