using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace AcsCore.MediaFileFormat
{
    /// <summary>
    /// A recording stream provider represents a provider of streams, i.e. returns a stream for
    /// a recording.
    /// </summary>
    public interface IRecordingStreamProvider
    {
        /// <summary>
        /// Occurs when a renewal event has been requested.
        /// </summary>
        /// <seealso cref="RequestRenewal"/>
        [SuppressMessageAttribute("Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix", Justification = "Is a state name, to make life easy.")]
        event EventHandler<EventArgs> RenewalRequested;

        /// <summary>
        /// Gets the file writer id that is currently used.
        /// </summary>
        FileWriterId CurrentFileWriterId { get; }

        /// <summary>
        /// Gets the currently media stream for the ongoing recording.
        /// </summary>
        /// <returns>the media stream</returns>
        /// <exception cref="ObjectDisposedException">if the instance has been disposed</exception>
        Stream ProvideMediaStream();

        /// <summary>
        /// Gets the currently index stream for the ongoing recording.
        /// </summary>
        /// <returns>the index stream</returns>
        /// <exception cref="ObjectDisposedException">if the instance has been disposed</exception>
        Stream ProvideIndexStream();

        /// <summary>
        /// Gets the currently metadata stream for the ongoing recording.
        /// </summary>
        /// <returns>the metadata stream</returns>
        /// <exception cref="ObjectDisposedException">if the instance has been disposed</exception>
        Stream ProvideMetadataStream();

        /// <summary>
        /// Requests the streams to be renewed, i.e. a new recording/read is in progress. Perform logging
        /// preferably after setting streams.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Renew", Justification = "Parameter should be a verb.")]
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification = "Use a normal operation to match other interfaces. R.Renewal might be requested more than one before finished so do not use here.")]
        void RequestRenewal();

        /// <summary>
        /// Call this method when the request streams are not longer valid, e.g. when they are
        /// to be closed.
        /// </summary>
        void ResetStreams();
    }
}
