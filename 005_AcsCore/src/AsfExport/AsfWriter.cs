using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;
using AXISFILEWRITERLib;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.MediaStreaming;

namespace AcsCore.AsfExport
{
    /// <summary>
    /// Leverages TELVONEX File Writer to write processed frames as Asf. Is not designed to be used without a media frame filter thread.
    /// </summary>
    public class AsfWriter : IMediaFrameWriteFilter
    {
        /// <summary>
        /// TELVONEX File Writer option that disables IO buffering of file writes.
        /// </summary>
        private const int DisableFileWriteIoBufferingOption = 2;

        private readonly string filePath;
        private readonly string signaturePassword;
        private readonly bool addSignature;
        private readonly ILog log = Log.Create();
        private State state;

        private TelvonexFileWriter telvonexFileWriter;
        private DateTime firstFrameTime;
        private MediaTypeFrame mediaTypeFrame;
        /// <summary>
        /// Null until the first video or audio frame; used to require a sync point first and to
        /// reject timestamps that do not increase.
        /// </summary>
        private DateTime? lastVideoTime;
        private DateTime? lastAudioTime;

        /// <summary>
        /// Creates a filter. Remember to call <see cref="Start"/> before calling Write.
        /// </summary>
        /// <param name="filePath">the path of the file to write; if it exists, it will be overwritten</param>
        public AsfWriter(string filePath)
            : this(filePath, false, string.Empty)
        {
            
        }

        /// <summary>
        /// Creates a filter. Remember to call <see cref="Start"/> before calling Write.
        /// </summary>
        /// <param name="filePath">the path of the file to write; if it exists, it will be overwritten</param>
        /// <param name="addSignature">true if a unique value should added to the metadata to identify the source</param>
        /// <param name="signaturePassword">the key used for the signature.</param>
        public AsfWriter(string filePath, bool addSignature, string signaturePassword)
        {
            log.Debug("Constructing");
            this.filePath = filePath;
            this.signaturePassword = signaturePassword;
            this.addSignature = addSignature;
            this.state = State.Stopped;
        }

        /// <summary>
        /// This is a work around to the problem where you have OS version(<2008, <Vista)
        /// where TELVONEX File Writer causes memory leaks.
        /// </summary>
        /// <remarks>Windows Server 2008 has the same internal version number as Vista</remarks>
        private static bool DoNotUseFileBuffering
        {
            // Evaluated on each access; true on systems older than Vista, where file buffering is
            // turned off.
            get { 
                return Environment.OSVersion.Version < CA.Core.OS.WindowsVersion.WindowsVistaVersion;  
            }
        }

        /// <summary>
        /// Check if the current system has support for Asf recording, i.e. if the Windows Media Format runtime is installed.
        /// </summary>
        /// <returns>true if supporting Asf recording</returns>
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(System.Guid)", Justification = "Guid has no meaning to localize")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Activator.CreateInstance(System.Type)", Justification = "Guid has no meaning to localize")]
        public static bool CheckRecordingCapability()
        {
            // The writer is only used to probe for the Windows Media Format runtime.
            var fileWriter = new TelvonexFileWriter();
            return fileWriter.CheckRecordingCapability();
        }

        /// <summary>
        /// Creates the TELVONEX File Writer. 
        /// </summary>
        /// <exception cref="InvalidOperationException">if started more than once or stop has been called</exception>
        /// <exception cref="InvalidOperationException">if Windows Media Format Runtime is not available</exception>
        public void Start()
        {
            log.Debug("Start");
            if (state != State.Stopped)
            {
                throw new InvalidOperationException("Cannot start when state is " + state);
            }

            telvonexFileWriter = new TelvonexFileWriter();

            if (!telvonexFileWriter.CheckRecordingCapability())
            {
                throw new InvalidOperationException("Windows Media Format Runtime is not available.");
            }

            if (addSignature)
            {
                telvonexFileWriter.AddSignature = addSignature;
            }

            if (!string.IsNullOrEmpty(signaturePassword))
            {
                telvonexFileWriter.SignaturePassword = signaturePassword;
            }

            if (DoNotUseFileBuffering)
            {
                Log.Info("Do not use file buffering since OS is older then Vista");
                telvonexFileWriter.Options = DisableFileWriteIoBufferingOption;
            }

            // Per-recording state is cleared here; MinValue in firstFrameTime means no video or
            // audio frame has set the time base yet.
            firstFrameTime = DateTime.MinValue;
            mediaTypeFrame = null;
            lastVideoTime = null;
            lastAudioTime = null;

            // Set last, so if creating the writer or the capability check throws, the writer stays
            // stopped: Start can be called again and Stop does not end a recording never begun.
            state = State.Started;
        }


        /// <summary>
        /// Finalizes the Asf file and release resources. This must be called once you are finished writing samples to
        /// an TELVONEX Writer object. 
        /// Note that if the file stop record takes a long time, COMException is ignored
        /// but logged as a warning.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Because COMException for some files takes so long")]
        public void Stop()
        {
            log.Debug("Stop");
            // Stop is idempotent: a second call, or a call before Start, only logs.
            if (state != State.Started)
            {
                log.Debug("Ignoring stop because state is {0}", state);
                return;
            }

            state = State.Stopped;

            log.Debug("FileWriter end record");

            try
            {
                // A COMException while finalising is only logged, so a partly written file is
                // kept.
                telvonexFileWriter.EndRecording();
            }
            catch (COMException e)
            {
                log.Warn("Error when finalizing file. {0}", e);
            }
        }

        /// <summary>
        /// Writes a media frame. Start must be called before calling Write.
        /// </summary>
        /// <param name="mediaFrame">frame to write</param>
        /// <exception cref="ArgumentNullException">if the frame is null</exception>
        /// <exception cref="InvalidOperationException">if the first frame is not MajorFormat.MediaType</exception>
        /// <exception cref="InvalidOperationException">if a media frame is less than the first frame time</exception>
        /// <exception cref="InvalidOperationException">if writing to a state other than started, for example, after a call to Stop</exception>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Using helper method in Parameter class.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Using helper method in Parameter class.")]
        public void Write(MediaFrame mediaFrame)
        {
            Parameter.RequiresNotNull(mediaFrame, "mediaFrame");

            if (this.state != State.Started)
            {
                log.Debug("Ignoring write because state is {0}", this.state);
                return;
            }

            // Validated before the drops below, so invalid frames throw rather than being silently
            // ignored.
            WriteArgumentChecks(mediaFrame);

            // Drop frames without meaning.
            if (mediaFrame.MajorFormat == MajorFormat.EndOfStream)
            {
                return;
            }

            if (mediaFrame.MajorFormat == MajorFormat.Subtitle)
            {
                return;
            }

            // The first frame that is not dropped must be MediaType (enforced in
            // WriteArgumentChecks), so this cast only sees a MediaTypeFrame.
            if (mediaTypeFrame == null)
            {
                mediaTypeFrame = (MediaTypeFrame)mediaFrame;
            }
            else if (mediaFrame.MajorFormat == MajorFormat.MediaType)
            {
                // TELVONEX File Writer does not support a new media type so the first one wins.
                return;
            }
            
            switch (mediaFrame.MajorFormat)
            {
                case MajorFormat.MediaType:
                    WriteMediaType(mediaFrame);
                    break;
                case MajorFormat.Configuration:
                    WriteConfiguration(mediaFrame);
                    break;
                case MajorFormat.Video:
                    WriteVideo(mediaFrame);
                    break;
                case MajorFormat.Audio:
                    WriteAudio(mediaFrame);
                    break;
                // Text, metadata and other formats reach here and stop the conversion with a
                // MediaException.
                default:
                    throw new MediaException("Unexpected major format found in file: {0}", MajorFormatDescription.GetDescription(mediaFrame.MajorFormat));
            }
        }


        /// <summary>
        /// Format a date-time with sufficient resolution such that it can be
        /// recognized as unique by the conversion software.
        /// </summary>
        /// <param name="dateTime">to format</param>
        /// <returns>formatted time</returns>
        private static string FormatDateTime(DateTime dateTime)
        {
            // Seven fractional digits reach tick resolution, so two distinct timestamps never
            // print the same in error messages.
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Begin record.
        /// </summary>
        /// <param name="mediaFrame">the media frame to write, must be MajorFormat.MediaType</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "By design: try to convert as much as possible (because some frames such as SMPTE-TT are not supported but we still want to write the video)")]
        private void WriteMediaType(MediaFrame mediaFrame)
        {
            log.Debug("FileWriter begin record to {0}", this.filePath);
            try
            {
                // BeginRecord creates or overwrites the file using the media type data; it runs
                // once, because later MediaType frames return early in Write.
                telvonexFileWriter.BeginRecord(filePath, mediaFrame.GetData());
            }
            catch (COMException ex)
            {
                throw new MediaException("Could not start writing to TELVONEX File Writer.", ex);
            }
        }

        /// <summary>
        /// Write configuration.
        /// The configuration should be added as StreamId=1, with sampleTime=0 and an offset=0.
        /// </summary>
        /// <param name="mediaFrame">the media frame to write, must be MajorFormat.Configuration</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "By design: try to convert as much as possible (because some frames such as SMPTE-TT are not supported but we still want to write the video)")]
        private void WriteConfiguration(MediaFrame mediaFrame)
        {
            try
            {
                // Configuration goes to stream 1 (video) at sample time 0, ahead of any timed
                // sample.
                telvonexFileWriter.WriteStreamSample(1, 0, 0, mediaFrame.GetData());
            }
            catch (COMException ex)
            {
                throw new MediaException("Could not configuration frame to TELVONEX File Writer.", ex);
            }
        }

        /// <summary>
        /// Write video.
        /// </summary>
        /// <param name="mediaFrame">the media frame to write, must be MajorFormat.Video</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "By design: try to convert as much as possible (because some frames such as SMPTE-TT are not supported but we still want to write the video)")]
        private void WriteVideo(MediaFrame mediaFrame)
        {
            UpdateFirstFrameTime(mediaFrame);
            this.lastVideoTime = mediaFrame.StartTime;
            try
            {
                // Video is stream 1 and audio is stream 2; sample times are ticks counted from the
                // first video or audio frame.
                telvonexFileWriter.WriteStreamSample(1, GetSampleTime(mediaFrame), 0, mediaFrame.GetData());
            }
            catch (COMException e)
            {
                throw new MediaException("Could not write video frame to TELVONEX File Writer.", ErrorMediaType.Video, e);
            }
        }

        /// <summary>
        /// Write audio.
        /// </summary>
        /// <param name="mediaFrame">the media frame to write, must be MajorFormat.Audio</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "By design: try to convert as much as possible (because some frames such as SMPTE-TT are not supported but we still want to write the video)")]
        private void WriteAudio(MediaFrame mediaFrame)
        {
            UpdateFirstFrameTime(mediaFrame);
            this.lastAudioTime = mediaFrame.StartTime;
            try
            {
                telvonexFileWriter.WriteStreamSample(2, GetSampleTime(mediaFrame), 0, mediaFrame.GetData());
            }
            catch (COMException e)
            {
                throw new MediaException("Could not write audio frame to TELVONEX File Writer.", ErrorMediaType.Audio, e);
            }
        }

        private void WriteArgumentChecks(MediaFrame mediaFrame)
        {
            if (mediaFrame == null)
            {
                throw new ArgumentNullException("mediaFrame");
            }

            // Don't check these types
            if (mediaFrame.MajorFormat == MajorFormat.EndOfStream)
            {
                return;
            }

            // Until a MediaType frame has arrived, every frame except end-of-stream is rejected.
            if (mediaTypeFrame == null && mediaFrame.MajorFormat != MajorFormat.MediaType)
            {
                throw new ArgumentException(
                    "MajorFormat of first frame must be MediaType. Found " +
                    MajorFormatDescription.GetDescription(mediaFrame.MajorFormat),
                    "mediaFrame");
            }

            // A repeated MediaType with identical content is accepted and dropped later; differing
            // content is an error because the file has a single media type.
            if (mediaFrame.MajorFormat == MajorFormat.MediaType &&
                this.mediaTypeFrame != null &&
                !this.mediaTypeFrame.HasSameContent(mediaFrame))
            {
                throw new ArgumentException("Different MediaType received.", "mediaFrame");
            }

            if (mediaFrame.MajorFormat == MajorFormat.Video)
            {
                // The first video frame must be a sync point so the file can be decoded from its
                // start.
                if (!lastVideoTime.HasValue && !mediaFrame.IsSyncPoint)
                {
                    throw new ArgumentException("First video frame must be sync point.", "mediaFrame");
                }

                // Timestamps must strictly increase per stream; equal timestamps are rejected too,
                // since sample times would collide.
                if (lastVideoTime.HasValue && mediaFrame.StartTime <= lastVideoTime)
                {
                    const string Message = "Video timestamp {0} is less than or equal to previous video timestamp: {1}";
                    throw new ArgumentException(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            Message,
                            FormatDateTime(mediaFrame.StartTime),
                            FormatDateTime(lastVideoTime.Value)), "mediaFrame");
                }
            }

            if (mediaFrame.MajorFormat == MajorFormat.Audio && lastAudioTime.HasValue && mediaFrame.StartTime <= lastAudioTime)
            {
                const string Message = "Audio timestamp {0} is less than or equal to previous audio timestamp: {1}.";
                throw new ArgumentException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        Message,
                        FormatDateTime(mediaFrame.StartTime),
                        FormatDateTime(lastAudioTime.Value)), "mediaFrame");
            }
        }

        /// <summary>
        /// Offsets media time by the start of the file.
        /// </summary>
        /// <param name="mediaFrame">the frame to sample</param>
        /// <returns>offset sample time</returns>
        private ulong GetSampleTime(MediaFrame mediaFrame)
        {
            // Cannot pass while the first frame sets firstFrameTime, but a frame older than the
            // first one would otherwise give a negative offset that cannot become a ulong.
            if (mediaFrame.StartTime < this.firstFrameTime)
            {
                throw new MediaException(
                    "The media frame time {0} is less than the start time of the recording {1}. MajorFormat: {2}",
                    FormatDateTime(mediaFrame.StartTime),
                    FormatDateTime(firstFrameTime),
                    MajorFormatDescription.GetDescription(mediaFrame.MajorFormat));
            }

            // The result is in 100 ns ticks, e.g. a frame 2 s after the first gives 20,000,000.
            return Convert.ToUInt64((mediaFrame.StartTime - firstFrameTime).Ticks);
        }

        private void UpdateFirstFrameTime(MediaFrame mediaFrame)
        {
            // The first video or audio frame fixes the time base; later frames of either stream
            // are measured from it.
            if (this.firstFrameTime == DateTime.MinValue)
            {
                this.firstFrameTime = mediaFrame.StartTime;
            }
        }

        #region enums

        /// <summary>
        /// The different states for this class.
        /// </summary>
        private enum State
        {
            Stopped,
            Started
        }

        #endregion
    }
}
