using System;

namespace Oblatec.Core.Infrastructure
{
    /// <summary>
    /// An error whose message is meant for the user, with an error code and an optional hint.
    /// </summary>
    public class UserMessageException : Exception
    {
        public ErrorCode Code { get; }

        public string Hint { get; }

        public UserMessageException(string message) : this(ErrorCode.NONE, message, null) { }

        public UserMessageException(string message, string hint) : this(ErrorCode.NONE, message, hint) { }

        public UserMessageException(ErrorCode code) : this(code, code.ToString(), null) { }

        public UserMessageException(ErrorCode code, string message) : this(code, message, null) { }

        public UserMessageException(ErrorCode code, string message, string hint) : base(message)
        {
            Code = code;
            Hint = hint;
        }

        public UserMessageException(Exception inner, string message) : base(message, inner) { }
    }
}
