/*
 * Exception for credentials that fail or lack admin rights; its message is fixed.
 */
using System;

namespace AcsCtt.Core.DeviceTester
{
    [Serializable]
    public class InvalidAdminCredentialsException : Exception
    {
        public InvalidAdminCredentialsException() : base("Credentials are invalid or the credentials do not allow admin privileges.")
        {
        }
    }
}
