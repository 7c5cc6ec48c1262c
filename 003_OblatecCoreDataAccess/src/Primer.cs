/*
 * Maps Primer to Bio_Primer and stamps EClass. It holds an optional origin ID, sequence data and a
 * two-character Direction.
 */
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("Bio_Primer")]
    public class Primer : PrimaryEntity
    {
        public Primer()
        {
            EClass = "Primer";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string OriginID{ get; set; }
        /// <summary>
        /// Unlike BioSequence.SeqData, SeqData here is neither Required nor length-limited.
        /// </summary>
        public string SeqData { get; set; }
        
        /// <summary>
        /// Direction is capped at two characters by both validation and column type.
        /// </summary>
        [StringLength(2)]
        [Column(TypeName = "VARCHAR(2)")]
        public string Direction { get; set; }
    }
}
