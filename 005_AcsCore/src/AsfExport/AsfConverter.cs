using Telvonex.Core.Logging;
using Telvonex.MediaStreaming;
using System;
using System.Threading;
using AcsCore.MediaFileFormat;


namespace AcsCore.AsfExport
{
    /// <summary>
    /// Converts recordings from a disk to an ASF file.
    /// </summary>
    public class AsfConverter
    {    
        private readonly IRecordingStreamSearcher recordingStreamSearcher;
        private readonly DateTime startTime;
        private readonly DateTime stopTime;
        private readonly string filePath;
        private readonly bool addSignature;
        private readonly string digitalSignaturePassword;

        /// <summary>
        /// Sets up the conversion.
        /// </summary>
        /// <param name="recordingStreamSearcher">searcher to retrieve recording streams</param>
        /// <param name="startTime">requested start time for conversion</param>
        /// <param name="stopTime">requested stop time for conversion</param>
        /// <param name="filePath">file path where to write the result</param>
        /// <param name="addSignature">true if a unique hash should be added when the conversion is done</param>
        /// <param name="digitalSignaturePassword">the password for the digital signature, only available for wmv verification from camera SD card</param>
        /// <exception cref="ArgumentNullException">if recordingStreamSearcher is <c>null</c></exception>
        public AsfConverter(IRecordingStreamSearcher recordingStreamSearcher, DateTime startTime, DateTime stopTime, string filePath, bool addSignature, string digitalSignaturePassword = "")
        {
            if (recordingStreamSearcher == null)
            {
                throw new ArgumentNullException("recordingStreamSearcher");
            }

            this.recordingStreamSearcher = recordingStreamSearcher;
            this.startTime = startTime;
            this.stopTime = stopTime;
            this.filePath = filePath;
            this.addSignature = addSignature;
            this.digitalSignaturePassword = digitalSignaturePassword;
        }

        /// <summary>
        /// Start and wait until the conversion is complete.
        /// </summary>
        /// <exception cref="InvalidCastException">if TELVONEX File Writer signature used, and it is different from the specified signature digital password</exception>
        /// <exception cref="InvalidOperationException">if TELVONEX File Writer signature used, and it has not been verified as valid</exception>
        /// <exception cref="ObjectDisposedException">if the searcher has been disposed</exception>
        /// <exception cref="MediaException">if there is an error in converting to ASF</exception>
        public void Run()
        {
            Log.Info("Start ASF conversion to {0}", this.filePath);

            // The reader feeds frames from the recording streams covering the requested interval;
            // it is disposed once the conversion ends, whether it succeeded or not.
            using (var fileReader = new MultipleFileReader(recordingStreamSearcher, null, null))
            {
                // BeforeOrAtStartTime begins at a frame at or before startTime, so the output can
                // include a short stretch before the requested start.
                fileReader.SetTimeInterval(startTime, stopTime, StartPosition.BeforeOrAtStartTime);

                // The signing overload is used only when addSignature is true; otherwise the
                // password is not passed to the writer at all.
                var asfWriter = this.addSignature ? new AsfWriter(filePath, addSignature, digitalSignaturePassword) : new AsfWriter(filePath);

                var filterThread = new MediaFrameFilterThread(ThreadPriority.BelowNormal)
                                       {
                                           Source = fileReader,
                                           Input = fileReader,
                                           Output = asfWriter,
                                           ThreadName = "AsfConversion"
                                       };

                // The error is captured from the filter thread's event and rethrown here on the
                // calling thread after the wait, so Run fails instead of returning as if
                // successful.
                Exception error = null;
                using (var completed = new AutoResetEvent(false))
                {
                    // Handlers are attached before Start so a thread that stops right away still
                    // signals the event; WaitOne blocks until Stopped is raised, with no timeout.
                    filterThread.Stopped += (e, a) => completed.Set();
                    filterThread.ErrorOccurred += (sender, e) => error = e.Error;

                    filterThread.Start();
                    completed.WaitOne();
                }

                if (error != null)
                {
                    throw new MediaException("Could not convert recordings to Asf", error);
                }
            }

            Log.Info("Completed ASF conversion to {0}", this.filePath);
        }
    }
}
