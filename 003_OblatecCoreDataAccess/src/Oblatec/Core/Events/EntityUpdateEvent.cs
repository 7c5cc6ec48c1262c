/*
 * Carries one entity's status before and after an update, as text and as a numeric rank, so
 * handlers can test whether a status was crossed.
 */
using Oblatec.Core.DataAccess.Entities;

namespace Oblatec.Core.Events
{
    public class EntityUpdateEvent
    {
        public int ID { get; set; }
        public PrimaryEntity Entity { get; set; }

        public string StatusBefore { get; set; }
        public int StatusNumericBefore { get; set; }

        public string StatusAfter { get; set; }
        public int StatusNumericAfter { get; set; }

        /// <summary>
        /// True only on the update that crosses the threshold: before 10, after 20, threshold 20
        /// gives true, and before 20 gives false.
        /// </summary>
        public bool Reached(string status)
        {
            return StatusNumericBefore < Status.Numeric(status) && StatusNumericAfter >= Status.Numeric(status);
        }
    }
}
