/*
 * Logger provider whose loggers write every message to the console as formatted text, whatever its
 * level or category.
 */
using Microsoft.Extensions.Logging;

namespace Oblatec.Core.DataAccess
{
    public class EFLoggerProvider : ILoggerProvider
    {
        public ILogger CreateLogger(string categoryName)
        {
            // The category is ignored, and each call returns a fresh logger that keeps no state.
            return new EFLogger();
        }

        public void Dispose()
        {
        }

        private class EFLogger : ILogger
        {
            public bool IsEnabled(LogLevel logLevel)
            {
                // Every level counts as enabled, so debug and trace messages are formatted and
                // printed too.
                return true;
            }

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, System.Exception exception, System.Func<TState, System.Exception, string> formatter)
            {
                System.Console.WriteLine(formatter(state, exception));
            }

            public System.IDisposable BeginScope<TState>(TState state)
            {
                // Returning null means logging scopes are not supported and nothing is tracked per
                // scope.
                return null;
            }
        }
    }
}
