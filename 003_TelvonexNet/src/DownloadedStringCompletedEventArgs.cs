/*
 * Carries a downloaded string together with the error, cancellation and user state of
 * AsyncCompletedEventArgs.
 */
using System;
using System.ComponentModel;

namespace Telvonex.Net
{
    public class DownloadedStringCompletedEventArgs : AsyncCompletedEventArgs
    {
        private string result;

        internal DownloadedStringCompletedEventArgs(Exception error, bool cancelled, object userState)
            : base(error, cancelled, userState)
        {
        }

        public string Result
        {
            get
            {
                // Throws when Error is set or Cancelled is true, so a result is only returned for
                // a successful download.
                RaiseExceptionIfNecessary();
                return this.result;
            }

            internal set
            {
                result = value;
            }
        }
    }
}
