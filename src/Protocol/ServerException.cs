/*
 * Carries a protocol error, such as an unexpected command name.
 */
using System;

namespace TT.Protocol
{
    public class ServerException : Exception
    {
        public ServerException(String mess) : base(mess)
        {
        }
    }
}
