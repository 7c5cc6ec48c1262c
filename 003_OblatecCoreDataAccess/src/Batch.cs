/*
 * Maps PnS_Batch rows as a PrimaryEntity tagged "Batch", holding optional 30-character references
 * to a plasmid and a cell clone, a stock unit, and who prepared the batch and when.
 */
using Oblatec.Core.DataAccess.Entities;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("PnS_Batch")]
    public class Batch : PrimaryEntity
    {
        public Batch ()
        {
            EClass = "Batch";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string PlasmidID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string CellCloneID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string StockUnit { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string PreparedBy { get; set; }

        /// <summary>
        /// Nullable, so it stays null until a preparation date is recorded.
        /// </summary>
        public DateTime? PreparedDate { get; set; }
    }
}
