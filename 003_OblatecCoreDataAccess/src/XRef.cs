/*
 * Maps Core_XRef rows, an AssociatedRecord that links two entities under a required Type. It has a
 * from side and a to side, each named by an ID and a class name. All of its columns are required
 * 30-character VARCHAR.
 */
using Oblatec.Core.DataAccess.Entities;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("Core_XRef")]
    public class XRef : AssociatedRecord
    {
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string Type { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string FromID { get; set; }

        /// <summary>
        /// Each side carries its class as well as its ID, so a link can join entities of different
        /// classes.
        /// </summary>
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string FromClass { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string ToID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string ToClass { get; set; }

    }
}
