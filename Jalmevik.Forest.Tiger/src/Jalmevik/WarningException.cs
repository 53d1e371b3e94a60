// Expected refusals whose message is shown to the user as it is (ServerWarningException: from a server's answer).
using System;

namespace Jalmevik
{
    public class WarningException : Exception
    {
        public WarningException(string message) : base(message)
        {
        }
    }

    public class ServerWarningException : WarningException
    {
        public ServerWarningException(string message) : base(message)
        {
        }
    }
}
