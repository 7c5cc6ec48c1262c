/*
 * Maps a ResultSqn row to Assay_ResultSqn, linking a required sample and bio-sequence with an
 * optional file and primer, each by a 30-character VARCHAR identifier.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Oblatec.Core.DataAccess.Entities;

namespace Oblatec.Core.DataAccess
{
    [Table("Assay_ResultSqn")]
    public class ResultSqn : ResultEntity
    {
        public ResultSqn() : base()
        {
            EClass = "ResultSqn";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string FileID { get; set; }

        /// <summary>
        /// Required makes validation reject null or empty text.
        /// </summary>
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string SampleID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string BioSequenceID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string PrimerID { get; set; }
    }
}
