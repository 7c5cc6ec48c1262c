/*
 * Maps one antibody sequence-analysis result to the Assay_ResultAbSeqAnalysis table through
 * data-annotation attributes, extending ResultEntity. The constructor tags each instance with its
 * class name in EClass. The attributes fix each column's type and length, and only BioSequenceID
 * is required.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Oblatec.Core.DataAccess.Entities;

namespace Oblatec.Core.DataAccess
{
    [Table("Assay_ResultAbSeqAnalysis")]
    public class ResultAbSeqAnalysis: ResultEntity
    {
        /// <summary>
        /// Sets EClass to the literal class name after the base constructor has run, overwriting
        /// any value the base set.
        /// </summary>
        public ResultAbSeqAnalysis() : base()
        {
            EClass = "ResultAbSeqAnalysis";
        }

        /// <summary>
        /// Required together with VARCHAR(30) means validation rejects null or empty text, and the
        /// value is at most 30 non-Unicode characters.
        /// </summary>
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string BioSequenceID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string AbChainID { get; set; }


        //Sequence Analysis
        public bool? IsAntibody { get; set; }


        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string Isotype { get; set; }

        [StringLength(50)]
        [Column(TypeName = "VARCHAR(50)")]
        public string CDR1 { get; set; }

        /// <summary>
        /// Nullable, so a row can carry a CDR sequence without its position. The code sets no rule
        /// on the position's base or range.
        /// </summary>
        public int? PosCDR1 { get; set; }

        [StringLength(50)]
        [Column(TypeName = "VARCHAR(50)")]
        public string CDR2 { get; set; }

        public int? PosCDR2 { get; set; }

        [StringLength(50)]
        [Column(TypeName = "VARCHAR(50)")]
        public string CDR3 { get; set; }

        public int? PosCDR3 { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string Species { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string GermlineV { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string GermlineJ { get; set; }

        /// <summary>
        /// This count is kept apart from the unbounded HyperMutations text, and nothing here keeps
        /// the two consistent.
        /// </summary>
        public int? NHyperMutations { get; set; }

        public string HyperMutations { get; set; }

        public string Numbering { get; set; }
    }
}
