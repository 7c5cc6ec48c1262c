/*
 * Maps RLS_DeptAccessMatrix rows, an AssociatedRecord that grants one user an access type on one
 * department. All three 30-character columns are required, so every row names a department, a user
 * and an access type.
 */
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("RLS_DeptAccessMatrix")]
    public class DeptAccessMatrix : AssociatedRecord
    {
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string DepartmentID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string UserID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string AccessType { get; set; }
    }
}
