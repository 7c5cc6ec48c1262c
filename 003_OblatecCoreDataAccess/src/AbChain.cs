/*
 * Maps AbChain records onto the Bio_AbChain table. The class is a PrimaryEntity whose constructor
 * stamps EClass with the class name. Its columns hold a cell clone ID, a species and the IDs of
 * full and variable protein and DNA sequences, each capped at 30 non-Unicode characters.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("Bio_AbChain")]
    public class AbChain : PrimaryEntity
    {
        public AbChain()
        {
            EClass = "AbChain";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string CellCloneID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string Species { get; set; }

        /// <summary>
        /// ChainType is held to two characters twice over: StringLength rejects longer values when
        /// annotations are validated, and VARCHAR(2) sizes the column to match.
        /// </summary>
        [StringLength(2)]
        [Column(TypeName = "VARCHAR(2)")]
        public string ChainType { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string FullProteinSeqID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string VarProteinSeqID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string FullDnaSeqID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string VarDnaSeqID { get; set; }
    }
}
