using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatec.Core.DataAccess.Entities;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("Core_Dashboard")]
    public class Dashboard : PrimaryEntity
    {
        public Dashboard()
        {
            EClass = "Dashboard";
        }

        /// <summary>
        /// Widgets is stored as JSON text and is hidden from serialization. Clients read and write
        /// it through WidgetsJson.
        /// </summary>
        [JsonIgnore]
        [Column(TypeName = "NVARCHAR(MAX)")]
        public string Widgets { get; set; }

        /// <summary>
        /// WidgetsJson is a special form of "Widgets" that allows the
        /// client to submit and retrieve this information without
        /// the added complexity of JSON escaping.
        /// </summary>
        [NotMapped]
        [JsonProperty("widgets")]
        public JRaw WidgetsJson
        {
            get
            {
                if (Widgets != null)
                {
                    return new JRaw(Widgets);
                }
                return new JRaw("null");
            }
            set
            {
                // A null value throws. A JSON null is stored as the text "null", not as a null
                // column.
                Widgets = value.ToString();
            }
        }

        /// <summary>
        /// Shares is stored as JSON text, while DashboardShares is an unmapped typed view. The two
        /// are not synced in this class.
        /// </summary>
        [JsonIgnore]
        [Column(TypeName = "NVARCHAR(MAX)")]
        public string Shares { get; set; }

        /// <summary>
        /// Same as WidgetsJson extended for Shares.
        /// </summary>
        [NotMapped]
        [JsonProperty("shares")]
        public JRaw SharesJson
        {
            get
            {
                if (Shares != null)
                {
                    return new JRaw(Shares);
                }
                return new JRaw("null");
            }
            set
            {
                Shares = value.ToString();
            }
        }

        [NotMapped]
        public DashboardShares DashboardShares { get; set; } = new DashboardShares();
    }

    /// <summary>
    /// Dashboards can be bound to a user, department, role, or project scope.
    /// </summary>
    public class DashboardShares
    {
        [NotMapped]
        public List<string> UserIDs { get; set; } = new List<string>();

        [NotMapped]
        public List<string> DepartmentIDs { get; set; } = new List<string>();

        [NotMapped]
        public List<string> ProjectIDs { get; set; } = new List<string>();

        [NotMapped]
        public List<string> UserRoles { get; set; } = new List<string>();
    }
}
