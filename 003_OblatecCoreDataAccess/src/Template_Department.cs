/*
 * Maps Core_Template_Department rows, an AssociatedRecord that links one template to one
 * department. Both IDs are required and limited to 30 characters.
 */
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("Core_Template_Department")]
    public class Template_Department : AssociatedRecord
    {
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string TemplateID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string DepartmentID { get; set; }
    }
}
