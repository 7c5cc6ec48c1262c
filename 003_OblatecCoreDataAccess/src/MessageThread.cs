/*
 * Maps Core_MessageThread rows as a PrimaryEntity tagged "MessageThread", which ties a thread to a
 * required subject, given by ID and class name, and to an optional project. Message rows point
 * back to it through ThreadID.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Oblatec.Core.DataAccess.Entities;

namespace Oblatec.Core.DataAccess
{
    [Table("Core_MessageThread")]
    public class MessageThread : PrimaryEntity
    {
        public MessageThread ()
        {
            EClass = "MessageThread";
        }
        
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string SubjectID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string SubjectClass { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string ProjectID { get; set; }
    }
}
