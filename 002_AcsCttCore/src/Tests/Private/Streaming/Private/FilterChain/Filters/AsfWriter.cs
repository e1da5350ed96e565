/*
 * Records a sequence of media frames to an ASF file through a COM-based file writer, optionally
 * signed with a password. Start creates and checks a fresh writer, Write validates each frame and
 * routes it, and Stop finalizes and releases the writer. Frames that arrive outside Start and Stop
 * are ignored. The first frame must be a MediaType frame, which opens the file; configuration,
 * video and audio frames follow as samples on stream 1 or 2, timed from the first audio or video
 * frame. Timestamps must rise strictly within each stream, and the first video frame must be a
 * sync point.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.MediaStreaming;

namespace AcsCtt.Core.Tests.Private.Streaming.Private.FilterChain.Filters
{
    internal class AsfWriter : IMediaFrameWriteFilter
    {
        private readonly ILog log = Telvonex.Core.Logging.Log.Create();
        private readonly string filePath;
        private readonly string signaturePassword;
        private readonly bool addSignature;
        /// <summary>
        /// Writes and Stop act only in Started; in any other state they just log.
        /// </summary>
        private State state;

        /// <summary>
        /// Created anew by each Start and released by Stop, so one instance serves exactly one
        /// recording.
        /// </summary>
        private AXISFILEWRITERLib.TelvonexFileWriter telvonexFileWriter;
        /// <summary>
        /// DateTime.MinValue marks it as not yet set. The first video or audio frame sets it, and
        /// it is the zero point for the sample times of both streams.
        /// </summary>
        private DateTime firstFrameTime;
        /// <summary>
        /// Holds the first MediaType frame received; any later MediaType frame is compared with it
        /// and must match.
        /// </summary>
        private MediaTypeFrame mediaTypeFrame;
        /// <summary>
        /// Start time of the last video frame written, or null until the first one. The checks use
        /// null to apply the first-frame rules.
        /// </summary>
        private DateTime? lastVideoTime;
        /// <summary>
        /// Same as lastVideoTime but for audio; while it is null, audio has no ordering rule.
        /// </summary>
        private DateTime? lastAudioTime;

        /// <summary>
        /// Chains to the two-argument constructor, which turns signing on, then turns it off again,
        /// so a file made through this constructor carries no signature.
        /// </summary>
        public AsfWriter(string filePath)
            : this(filePath, string.Empty)
        {
            addSignature = false;
        }

        /// <summary>
        /// Signing stays on with the given password. The state begins as Stopped, so Start must be
        /// called before frames are written.
        /// </summary>
        public AsfWriter(string filePath, string signaturePassword)
        {
            log.Debug("Constructing");
            this.filePath = filePath;
            this.signaturePassword = signaturePassword;
            this.addSignature = true;
            state = State.Stopped;
        }

        /// <summary>
        /// Checks if the ASF library is installed.
        /// </summary>
        /// <returns>True if ASF library is installed, otherwise false.</returns>
        public static bool CheckRecordingCapability()
        {
            // A throwaway writer is used only to ask the question and is released at once.
            var fileWriter = new AXISFILEWRITERLib.TelvonexFileWriter();
            bool isInstalled = fileWriter.CheckRecordingCapability();
            if (Marshal.IsComObject(fileWriter))
            {
                Marshal.FinalReleaseComObject(fileWriter);
            }
            return isInstalled;
        }

        public void Start()
        {
            log.Debug("Start");
            // Calling Start while already Started throws, so each new recording needs a Stop
            // first.
            if (state != State.Stopped)
            {
                throw new InvalidOperationException("Cannot start when state is " + state);
            }

            telvonexFileWriter = new AXISFILEWRITERLib.TelvonexFileWriter();

            bool supported = telvonexFileWriter.CheckRecordingCapability();
            if (supported == false)
            {
                throw new InvalidOperationException("Windows Media Format Runtime is not available.");
            }

            // State is set once the writer is created and capable, so a failed Start leaves it
            // Stopped.
            state = State.Started;

            if (addSignature)
            {
                telvonexFileWriter.AddSignature = addSignature;
                telvonexFileWriter.SignaturePassword = signaturePassword;
            }

            // Resets the per-recording state, so a Start after Stop begins a new file with fresh
            // checks and a fresh time base.
            firstFrameTime = DateTime.MinValue;
            mediaTypeFrame = null;
            lastVideoTime = null;
            lastAudioTime = null;
        }

        public void Stop()
        {
            log.Debug("Stop");
            // Calling Stop twice, or without a Start, only logs.
            if (state != State.Started)
            {
                log.Debug("Ignoring stop because state is {0}", state);
                return;
            }

            // The state is set to Stopped before finalizing, so the writer counts as stopped even
            // if EndRecording fails, and later writes are ignored.
            state = State.Stopped;

            log.Debug("FileWriter end record");
            try
            {
                telvonexFileWriter.EndRecording();
            }
            catch (COMException e)
            {
                // Windows Media Format Runtime can fail finalizing the file.
                log.Warn("Error when finalizing file. {0}", e);
            }

            // Only the Windows library's writer is a COM object to release.
            if (Marshal.IsComObject(telvonexFileWriter))
            {
                Marshal.FinalReleaseComObject(telvonexFileWriter);
            }
        }

        public void Write(MediaFrame mediaFrame)
        {
            Parameter.RequiresNotNull(mediaFrame, "mediaFrame");
            Log.Debug(mediaFrame);

            if (state != State.Started)
            {
                log.Debug("Ignoring write because state is {0}", state);
                return;
            }

            // Validation runs before anything is written, so an invalid frame throws
            // ArgumentException and leaves the file and the stored timestamps unchanged.
            WriteArgumentChecks(mediaFrame);
            if (mediaFrame.MajorFormat == MajorFormat.VideoHeader)
            {
                // Header is not supported by this IMediaFrameWriteFilter, it is the same as configuration but for non-H.264.
                return;
            }

            if (mediaFrame.MajorFormat == MajorFormat.EndOfStream)
            {
                // EOS frame has no data, no need to write
                return;
            }

            // Only a MediaType frame can reach here while mediaTypeFrame is null, because the
            // checks throw for anything else, so the cast holds. That frame then falls through to
            // the switch, which opens the file.
            if (mediaTypeFrame == null)
            {
                mediaTypeFrame = (MediaTypeFrame)mediaFrame;
            }
            else if (mediaFrame.MajorFormat == MajorFormat.MediaType)
            {
                // Ignore media type frames, except for the first one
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

                default:
                    throw new MediaException(
                        "Unexpected major format found in file: {0}", 
                        MajorFormatDescription.GetDescription(mediaFrame.MajorFormat));
            }
        }

        /// <summary>
        /// Seven fractional digits keep full tick precision, so timestamps that differ by only a
        /// few ticks still print differently in error messages.
        /// </summary>
        private static string FormatDateTime(DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture);
        }

        private void WriteMediaType(MediaFrame mediaFrame)
        {
            log.Debug("FileWriter begin record to {0}", filePath);
            try
            {
                // The MediaType frame's bytes are handed to the writer together with the path to
                // begin the recording.
                telvonexFileWriter.BeginRecord(filePath, mediaFrame.GetData());
            }
            catch (COMException e)
            {
                throw new MediaException("Could not start writing to TELVONEX File Writer.", e);
            }
        }

        private void WriteConfiguration(MediaFrame mediaFrame)
        {
            // stream number = 1 for video, 2 for audio.
            try
            {
                // Configuration goes to the video stream at sample time 0 and does not touch
                // firstFrameTime.
                telvonexFileWriter.WriteStreamSample(1, 0, 0, mediaFrame.GetData());
            }
            catch (COMException e)
            {
                throw new MediaException("Could not configuration frame to TELVONEX File Writer.", e);
            }
        }

        private void WriteVideo(MediaFrame mediaFrame)
        {
            // This has to run before GetSampleTime, so the very first frame gets sample time 0
            // instead of failing the earlier-than-start check.
            UpdateFirstFrameTime(mediaFrame);
            lastVideoTime = mediaFrame.StartTime;
            try
            {
                telvonexFileWriter.WriteStreamSample(1, GetSampleTime(mediaFrame), 0, mediaFrame.GetData());
            }
            catch (COMException e)
            {
                throw new MediaException("Could not write video frame to TELVONEX File Writer.", ErrorMediaType.Video, e);
            }
        }

        private void WriteAudio(MediaFrame mediaFrame)
        {
            UpdateFirstFrameTime(mediaFrame);
            lastAudioTime = mediaFrame.StartTime;
            try
            {
                // Audio uses stream 2 but shares the time base set by whichever stream wrote
                // first.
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

            // VideoHeader frames skip every check, including the MediaType-first rule, because
            // Write drops them anyway.
            if (mediaFrame.MajorFormat == MajorFormat.VideoHeader)
            {
                // VideoHeader is not supported, it is the same as Configuration for non-H.264.
                return;
            }

            if (mediaTypeFrame == null && mediaFrame.MajorFormat != MajorFormat.MediaType)
            {
                throw new ArgumentException(
                    "MajorFormat of first frame must be MediaType. Found " 
                        + MajorFormatDescription.GetDescription(mediaFrame.MajorFormat), 
                    "mediaFrame");
            }

            // A repeated MediaType frame is allowed only if its content is identical; a changed
            // format partway through the file throws.
            if (mediaFrame.MajorFormat == MajorFormat.MediaType && mediaTypeFrame != null
                && !mediaTypeFrame.HasSameContent(mediaFrame))
            {
                throw new ArgumentException("Different MediaType received.", "mediaFrame");
            }

            if (mediaFrame.MajorFormat == MajorFormat.Video)
            {
                if (lastVideoTime == null && !mediaFrame.IsSyncPoint)
                {
                    throw new ArgumentException("First video frame must be sync point.", "mediaFrame");
                }

                // Equal timestamps also fail. For example, two video frames both at 0.040 s throw
                // on the second one.
                if (lastVideoTime != null && mediaFrame.StartTime <= lastVideoTime)
                {
                    const string Message = "Video timestamp {0} is less than or equal to previous video timestamp: {1}";
                    throw new ArgumentException(
                        string.Format(
                            CultureInfo.InvariantCulture, 
                            Message, 
                            FormatDateTime(mediaFrame.StartTime), 
                            FormatDateTime(lastVideoTime.Value)), 
                        "mediaFrame");
                }
            }

            if (mediaFrame.MajorFormat == MajorFormat.Audio && lastAudioTime != null)
            {
                if (mediaFrame.StartTime <= lastAudioTime)
                {
                    const string Message = "Audio timestamp {0} is less than or equal to previous audio timestamp: {1}.";
                    throw new ArgumentException(
                        string.Format(
                            CultureInfo.InvariantCulture, 
                            Message, 
                            FormatDateTime(mediaFrame.StartTime), 
                            FormatDateTime(lastAudioTime.Value)), 
                        "mediaFrame");
                }
            }
        }

        private ulong GetSampleTime(MediaFrame mediaFrame)
        {
            // Example: video first arrives at 10:00:00.000 and sets the base; an audio frame
            // stamped 09:59:59.980 then throws here because it is earlier than the base.
            if (mediaFrame.StartTime < firstFrameTime)
            {
                const string message = "The media frame time {0} is less than the start time of the recording {1}. MajorFormat: {2}";
                throw new MediaException(
                    message, 
                    FormatDateTime(mediaFrame.StartTime), 
                    FormatDateTime(firstFrameTime), 
                    MajorFormatDescription.GetDescription(mediaFrame.MajorFormat));
            }

            // Sample times are in 100 ns ticks from the base. A frame 40 ms after the first one
            // gives 400,000.
            return Convert.ToUInt64((mediaFrame.StartTime - firstFrameTime).Ticks);
        }

        private void UpdateFirstFrameTime(MediaFrame mediaFrame)
        {
            // The first frame of either stream fixes the base for the whole recording; later
            // frames never move it.
            if (firstFrameTime == DateTime.MinValue)
            {
                firstFrameTime = mediaFrame.StartTime;
            }
        }

        private enum State
        {
            Stopped, 
            Started
        }
    }
}
