using System;

namespace TT.Protocol
{
    /// <summary>
    /// Raised when the user aborts the progress that a transfer shares.
    /// </summary>
    public class UserAbortException : Exception
    {
        public UserAbortException() : base("Aborted by the user")
        {
        }
    }
}
