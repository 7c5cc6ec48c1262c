namespace Oblatec.Core.Events
{
    /// <summary>
    /// The rank of a status in the request life cycle.
    /// </summary>
    public static class Status
    {
        private static readonly string[] Order = { "Initial", "Sent", "Received", "InProgress", "Reported", "Completed" };

        /// <summary>
        /// Null, unknown and Initial are 0; each later status ranks higher.
        /// </summary>
        public static int Numeric(string status)
        {
            int index = System.Array.IndexOf(Order, status);
            return index < 0 ? 0 : index;
        }
    }
}
