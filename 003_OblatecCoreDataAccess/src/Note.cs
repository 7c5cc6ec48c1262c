/*
 * Maps Core_Note rows as a PrimaryEntity tagged "Note" that attaches free text to any subject,
 * named by a required class name and ID of up to 30 characters each.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Oblatec.Core.DataAccess.Entities;

namespace Oblatec.Core.DataAccess
{
    [Table("Core_Note")]
    public class Note : PrimaryEntity
    {
        public Note ()
        {
            EClass = "Note";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string SubjectClass { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string SubjectID { get; set; }

        public string Content { get; set; }
    }
}
