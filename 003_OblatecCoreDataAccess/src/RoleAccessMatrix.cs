/*
 * Maps RLS_RoleAccessMatrix rows, an AssociatedRecord that gives a required user a role,
 * optionally with a project ID and a department ID.
 */
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("RLS_RoleAccessMatrix")]
    public class RoleAccessMatrix : AssociatedRecord
    {
        /// <summary>
        /// Role is NVARCHAR(100), wider than the 30-character VARCHAR IDs, and may hold Unicode
        /// text.
        /// </summary>
        [StringLength(100)]
        [Column(TypeName = "NVARCHAR(100)")]
        [Required]
        public string Role { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string UserID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string ProjectID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string DepartmentID { get; set; }
    }
}
