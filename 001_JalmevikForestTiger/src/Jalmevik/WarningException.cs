using System;

namespace Jalmevik
{
    /// <summary>An expected refusal whose message is shown to the user as it is.</summary>
    public class WarningException : Exception
    {
        public WarningException(string message) : base(message)
        {
        }
    }

    /// <summary>A refusal that comes from a server's answer.</summary>
    public class ServerWarningException : WarningException
    {
        public ServerWarningException(string message) : base(message)
        {
        }
    }
}
