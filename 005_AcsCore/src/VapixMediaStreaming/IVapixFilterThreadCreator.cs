using System;
using System.Diagnostics.CodeAnalysis;
using Telvonex.MediaStreaming;
using Telvonex.MediaStreaming.RtspClient;
using HttpConnection = Telvonex.MediaStreaming.RtspClient.HttpConnection;

namespace AcsCore.VapixMediaStreaming
{
    /// <summary>
    /// This interface defines methods to create the filter thread that reads media frames
    /// from the camera and writes them into the provided media frame write filter.
    /// </summary>
    public interface IVapixFilterThreadCreator
    {
        /// <summary>
        /// Creates a filter thread with the default configuration.
        /// </summary>
        /// <param name="mediaFrameWriteFilter">the filter to write read media frames to</param>
        /// <param name="camera">the camera to read media frames from</param>
        /// <param name="configuration">the media stream configuration to create filter thread for</param>
        /// <returns>thread created</returns>
        /// <exception cref="ArgumentNullException">if <paramref name="mediaFrameWriteFilter"/> or <paramref name="camera"/></exception>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "VariableDoesNotContainNullObject")]
        IFilterThread Create(IMediaFrameWriteFilter mediaFrameWriteFilter, TelvonexCamera camera, VapixMediaStreamConfiguration configuration);

        /// <summary>
        /// Creates a filter thread with the specified parameters.
        /// </summary>
        /// <param name="mediaFrameWriteFilter">the filter to write read media frames to</param>
        /// <param name="camera">the camera to read media frames from</param>
        /// <param name="configuration">the media stream configuration to create filter thread for</param>
        /// <param name="streamParameterReceived">called when a stream parameter is fetched from a recording or from stream configuration</param>
        /// <param name="mediaTimeMappingUpdated">called when media timestamps are updated, suppled with logical media timestamp and NTP timestamp</param>
        /// <returns>thread created</returns>
        /// <exception cref="ArgumentNullException">if <paramref name="mediaFrameWriteFilter"/> or <paramref name="camera"/></exception>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "VariableDoesNotContainNullObject")]
        IFilterThread Create(IMediaFrameWriteFilter mediaFrameWriteFilter, TelvonexCamera camera, VapixMediaStreamConfiguration configuration, HttpConnection.StreamParameterReceivedAction streamParameterReceived, Action<DateTime, DateTime> mediaTimeMappingUpdated = null);
    
        /// <summary>
        /// Creates a filter thread to retrieve a recording using the FOCAL protocol.
        /// </summary>
        /// <param name="mediaFrameWriteFilter">the filter to write read media frames to</param>
        /// <param name="camera">the camera to read media frames from</param>
        /// <param name="recordingId">the recording id to play</param>
        /// <param name="mediaStartTime">the local media time to start playing</param>
        /// <returns>thread created</returns>
        /// <exception cref="ArgumentNullException">if <paramref name="mediaFrameWriteFilter"/> or <paramref name="camera"/></exception>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Variablecannotbenull,userhelpermethod")]
        IFilterThread Create(IMediaFrameWriteFilter mediaFrameWriteFilter, TelvonexCamera camera, string recordingId, DateTime mediaStartTime);
    }
}
