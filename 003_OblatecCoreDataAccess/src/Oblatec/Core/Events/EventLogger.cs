/*
 * Bridges Rebus's logging to Microsoft.Extensions.Logging. Rebus asks the factory for one logger
 * per type. Each wrapper it gets back forwards Debug, Info, Warn and Error calls to the matching
 * ILogger level, passing the message template and its arguments through unchanged.
 */
using Microsoft.Extensions.Logging;
using Rebus.Logging;
using System;

namespace Oblatec.Core.Events
{
    public class EventLoggerFactory : AbstractRebusLoggerFactory
    {
        private readonly ILoggerFactory _logger;

        public EventLoggerFactory(ILoggerFactory logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Rebus's base factory calls this for each type; the ILogger category is derived from that
        /// type, so per-namespace log level filters also apply to Rebus classes.
        /// </summary>
        protected override ILog GetLogger(Type type)
        {
            return new EventLogger(_logger.CreateLogger(type));
        }
    }

    public class EventLogger : ILog
    {
        private readonly ILogger _logger;

        public EventLogger(ILogger logger)
        {
            _logger = logger;
        }

        public void Debug(string message, params object[] objs)
        {
            _logger.LogDebug(message, objs);
        }

        public void Info(string message, params object[] objs)
        {
            _logger.LogInformation(message, objs);
        }

        public void Warn(string message, params object[] objs)
        {
            _logger.LogWarning(message, objs);
        }

        public void Warn(Exception exception, string message, params object[] objs)
        {
            _logger.LogWarning(exception, message, objs);
        }

        public void Error(Exception exception, string message, params object[] objs)
        {
            _logger.LogError(exception, message, objs);
        }

        public void Error(string message, params object[] objs)
        {
            _logger.LogError(message, objs);
        }
    }
}
