/*
 * Maps a user role to the Core_UserRole table and keeps its own modified-date, modified-UTC and
 * modified-by columns. CreatedAudit fills the created and modified stamps together, while
 * ModifiedAudit runs the base audit first and then refreshes the modified stamps from Now and the
 * current user.
 */
using Oblatec.Core.DataAccess.Entities;
using Oblatec.Core.Infrastructure;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("Core_UserRole")]
    public class UserRole : BasicEntity
    {
        public static readonly string DATA_MANAGER = "DataManager";

        public UserRole()
        {
            EClass = "UserRole";
        }

        [StringLength(100)]
        [Column(TypeName = "NVARCHAR(100)")]
        [Required]
        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Not stored; only the single Description string is persisted.
        /// </summary>
        [NotMapped]
        public List<string> Descriptions { get; set; }

        [Required]
        public int Version { get; set; }

        [Required]
        public System.DateTime ModifiedDate { get; set; }

        [Required]
        public System.DateTime ModifiedUtc { get; set; }

        [Required]
        public string ModifiedBy { get; set; }

        [NotMapped]
        public bool UsedByApp { get; set; }

        public override void ModifiedAudit(CurrentUser currentUser)
        {
            base.ModifiedAudit(currentUser);

            ModifiedDate = Now.Date;
            ModifiedUtc = Now.Utc;
            ModifiedBy = currentUser.ID;
        }

        public override void CreatedAudit(CurrentUser currentUser)
        {
            CreatedDate = Now.Date;
            CreatedUtc = Now.Utc;
            CreatedBy = currentUser.ID;
            // The modified values copy the created values set just above, so both pairs match on a
            // newly created role.
            ModifiedDate = CreatedDate;
            ModifiedUtc = CreatedUtc;
            ModifiedBy = currentUser.ID;
        }
    }
}
