/*
 * Passes each frame to the next filter unchanged and, after every tenth frame, adds a StatusFrame
 * that tells whether the rate limiter is limiting data. Output can be set only once and must be
 * set before Start, which resets the count.
 */
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.MediaStreaming;

namespace AcsCore.MediaFileFormat
{
	public class StatusFrameWriter : IMediaFrameWriteFilter
	{
		/// <summary>
		/// For example, after frames 1 to 10 are written, a status frame follows and the count goes
		/// back to 0. Status frames are not counted.
		/// </summary>
		private const int StatusFrameInterval = 10;

		private readonly MediaFrameDataRateLimiter mediaFrameDataRateLimiter;
		private IMediaFrameWriteFilter output;
		private int frameCounter;

		public IMediaFrameWriteFilter Output
		{
			get { return output; }
			set
			{
				if (output != null)
				{
					throw new System.InvalidOperationException("Output filter already set.");
				}
				output = value;
			}
		}

		public StatusFrameWriter(MediaFrameDataRateLimiter mediaFrameDataRateLimiter)
		{
			this.mediaFrameDataRateLimiter = mediaFrameDataRateLimiter;
		}

		public void Start()
		{
			if (output == null)
			{
				throw new System.InvalidOperationException("Output filter has not been set.");
			}
			Log.Debug("Start");
			frameCounter = 0;
			output.Start();
		}

		public void Stop()
		{
			Log.Debug("Stop");
			output.Stop();
		}

		public void Write(MediaFrame mediaFrame)
		{
			Parameter.RequiresNotNull(mediaFrame, "mediaFrame");

			output.Write(mediaFrame);
			++frameCounter;

			if (frameCounter == StatusFrameInterval)
			{
				WriteStatusFrame();
				frameCounter = 0;
			}
		}

		private void WriteStatusFrame()
		{
			// With no rate limiter, the status frame reports no limiting.
			bool rateLimitData = false;
			if (mediaFrameDataRateLimiter != null)
			{
				rateLimitData = mediaFrameDataRateLimiter.IsDataRateLimited;
			}

			output.Write(new StatusFrame(rateLimitData));
		}
	}
}
