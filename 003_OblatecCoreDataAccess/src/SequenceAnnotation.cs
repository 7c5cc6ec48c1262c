/*
 * Maps an annotation on a bio-sequence to Bio_SequenceAnnotation as a PrimaryEntity. It names an
 * optional result set and fragment, a required start and end position, and a value in int,
 * decimal, float or text form.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Oblatec.Core.DataAccess.Entities;

namespace Oblatec.Core.DataAccess
{
    [Table("Bio_SequenceAnnotation")]
    public class SequenceAnnotation : PrimaryEntity
    {
        public SequenceAnnotation() : base()
        {
            EClass = "SequenceAnnotation";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string ResultSetID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string BioSequenceID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string Fragment { get; set; }

        /// <summary>
        /// Non-nullable ints, so Required is always met and an unset position stores 0. No check
        /// keeps StartPos at or below EndPos.
        /// </summary>
        [Required]
        public int StartPos { get; set; }

        [Required]
        public int EndPos { get; set; }

        public int? ValueInt { get; set; }
        public decimal? ValueDecimal { get; set; }

        [StringLength(200)]
        [Column(TypeName = "NVARCHAR(200)")]
        [Required]
        public string ValueText { get; set; }
        public double? ValueFloat { get; set; }
    }
}
