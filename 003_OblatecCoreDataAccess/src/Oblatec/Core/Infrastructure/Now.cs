using System;

namespace Oblatec.Core.Infrastructure
{
    /// <summary>
    /// The clock for the audit columns: Utc for the *Utc columns, Date for the *Date columns.
    /// </summary>
    public static class Now
    {
        public static DateTime Utc => DateTime.UtcNow;

        public static DateTime Date => DateTime.UtcNow.Date;
    }
}
