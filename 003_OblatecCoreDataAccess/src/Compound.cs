/*
 * Maps Compound to Bio_Compound and stamps EClass. It holds optional origin, species and full
 * protein and DNA sequence IDs of up to 30 VARCHAR characters, plus two optional numeric measures.
 */
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("Bio_Compound")]
    public class Compound : PrimaryEntity
    {
        public Compound()
        {
            EClass = "Compound";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string OriginID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string Species { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string FullProteinSeqID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string FullDnaSeqID { get; set; }

        /// <summary>
        /// MW and Density are nullable doubles, so a compound can be saved with either left unset.
        /// No unit is stored beside them.
        /// </summary>
        public double? MW { get; set; }

        public double? Density { get; set; }
    }
}
