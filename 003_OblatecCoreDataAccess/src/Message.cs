/*
 * Maps Core_Message rows as a PrimaryEntity tagged "Message". Each message belongs to a thread
 * through ThreadID and to a subject named by its ID and class name. It also has an optional
 * ProjectID, free-text Content and a required IsDecision flag.
 */
using System;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Oblatec.Core.DataAccess.Entities;

namespace Oblatec.Core.DataAccess
{
    [Table("Core_Message")]
    public class Message : PrimaryEntity
    {
        public Message ()
        {
            EClass = "Message";
        }

        /// <summary>
        /// Nullable, so a message row may exist before DtiSent is set.
        /// </summary>
        public DateTime? DtiSent { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string ThreadID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string SubjectID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string SubjectClass { get; set; }

        public string Content { get; set; }

        [Required]
        public bool IsDecision { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string ProjectID { get; set; }

    }
}
