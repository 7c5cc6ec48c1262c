/*
 * Maps MD_UserLogon rows, an AssociatedRecord tied to a required UserID, with a nullable UTC
 * timestamp of the last session start.
 */
using Oblatec.Core.DataAccess.Entities;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("MD_UserLogon")]
    public class UserLogon : AssociatedRecord
    {
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string UserID { get; set; }

        public DateTime? LastSessionStartedUtc { get; set; }
    }
}
