/*
 * Buffers video and audio frames in two queues and writes them to Output in time order once the
 * stream's MediaType frame says it has both tracks. Any other frame first drains both queues, so
 * it keeps its place after the media that came before it. Stop drains them too.
 */
using System;
using System.Collections.Generic;

namespace Telvonex.MediaStreaming
{
    /// <summary>
    /// Puts the video and audio frames of a stream with both into the order of their times
    /// (they arrive on separate channels, each in order). A frame waits for one of the other
    /// kind, at most until its own kind is a second ahead of it.
    /// </summary>
    public class MediaFrameInterleaver : MediaFrameFilter
    {
        private static readonly TimeSpan Window = TimeSpan.FromSeconds(1);

        private readonly Queue<MediaFrame> video = new Queue<MediaFrame>();
        private readonly Queue<MediaFrame> audio = new Queue<MediaFrame>();
        private MediaFrame lastVideo;
        private MediaFrame lastAudio;
        /// <summary>
        /// False until a MediaType frame with both tracks arrives, so media frames before it are
        /// written straight through.
        /// </summary>
        private bool interleave;

        public override void Start()
        {
            video.Clear();
            audio.Clear();
            interleave = false;
            base.Start();
        }

        public override void Stop()
        {
            Flush();
            base.Stop();
        }

        public override void Write(MediaFrame mediaFrame)
        {
            switch (mediaFrame.MajorFormat)
            {
                case MajorFormat.Video:
                    video.Enqueue(mediaFrame);
                    lastVideo = mediaFrame;
                    break;
                case MajorFormat.Audio:
                    audio.Enqueue(mediaFrame);
                    lastAudio = mediaFrame;
                    break;
                default:
                    Flush();
                    if (mediaFrame.MajorFormat == MajorFormat.MediaType)
                    {
                        var mediaTypes = TelvonexMediaTypeArray.Parse(mediaFrame.GetData());
                        interleave = mediaTypes.VideoMediaType != null && mediaTypes.AudioMediaType != null;
                    }

                    Output.Write(mediaFrame);
                    return;
            }

            if (!interleave)
            {
                Flush();
                return;
            }

            // When both queues have a head, the earlier one can go, since each kind arrives in
            // order. Otherwise a head goes once its own kind is more than a second ahead of it.
            // For example, a video head at 10.0 s with the newest video at 11.2 s and no audio
            // gives 1.2 s > 1 s, so the head is written.
            while ((video.Count > 0 && audio.Count > 0)
                || (video.Count > 0 && lastVideo.StartTime - video.Peek().StartTime > Window)
                || (audio.Count > 0 && lastAudio.StartTime - audio.Peek().StartTime > Window))
            {
                WriteEarliest();
            }
        }

        private void Flush()
        {
            while (video.Count > 0 || audio.Count > 0)
            {
                WriteEarliest();
            }
        }

        private void WriteEarliest()
        {
            // Ties go to video, and an empty audio queue also picks video.
            var fromVideo = audio.Count == 0 || (video.Count > 0 && video.Peek().StartTime <= audio.Peek().StartTime);
            Output.Write(fromVideo ? video.Dequeue() : audio.Dequeue());
        }
    }
}
