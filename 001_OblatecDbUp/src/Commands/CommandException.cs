/*
 * Exception that the commands throw when a DbUp run or a data-model check fails, optionally
 * wrapping the underlying cause.
 */
using System;

namespace Oblatec.DbUp.Commands
{
    [Serializable]
    public class CommandException: Exception
    {
        public CommandException() : base() { }
        public CommandException(string message) : base(message) { }
        public CommandException(string message, Exception innerException) : base(message, innerException) { }
    }
}
