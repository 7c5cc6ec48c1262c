/*
 * Adds a console logger provider to a context's logger factory, at most once per process.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Oblatec.Core.DataAccess
{
    /// <summary>
    /// From: https://github.com/aspnet/Entity/issues/6236
    /// </summary>
    public static class DbContextExtensions
    {
        /// <summary>
        /// Static flag: once the first call has added the provider, every later call returns at
        /// once without adding another.
        /// </summary>
        private static bool providerHasBeenAdded;

        public static void LogToConsole(this DbContext context)
        {
            if (providerHasBeenAdded)
            {
                return;
            }

            var loggerFactory = context.GetInfrastructure().GetService<ILoggerFactory>();
            loggerFactory.AddProvider(new EFLoggerProvider());

            providerHasBeenAdded = true;
        }
    }
}
