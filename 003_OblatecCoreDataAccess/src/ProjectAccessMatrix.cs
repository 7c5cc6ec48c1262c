/*
 * Maps RLS_ProjectAccessMatrix rows, an AssociatedRecord that grants a required access type on a
 * required project. A row may name a user, a department or both.
 */
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("RLS_ProjectAccessMatrix")]
    public class ProjectAccessMatrix : AssociatedRecord
    {
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string ProjectID { get; set; }

        /// <summary>
        /// UserID and DepartmentID are both optional here, unlike DeptAccessMatrix, where UserID is
        /// required.
        /// </summary>
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string UserID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string DepartmentID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string AccessType { get; set; }
    }
}
