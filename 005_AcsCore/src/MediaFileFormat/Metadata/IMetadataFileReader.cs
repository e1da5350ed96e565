/*
 * Declares a metadata reader that is both a read filter and a source, with a settable time
 * interval.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Telvonex.MediaStreaming;

namespace AcsCore.MediaFileFormat.Metadata
{
    public interface IMetadataFileReader : IMediaFrameReadFilter, ISourceFilter
    {
        void SetTimeInterval(DateTime startTime, DateTime stopTime);
    }
}
