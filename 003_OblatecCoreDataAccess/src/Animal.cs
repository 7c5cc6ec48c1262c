/*
 * Maps an animal record to the PnS_Animal table as a barcoded entity, with its origin, group,
 * cage, location and position held as short text columns. The constructor sets EClass to "Animal".
 */
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("PnS_Animal")]
    public class Animal : PrimaryEntity, IBarcodedEntity
    {
        public Animal()
        {
            EClass = "Animal";
        }

        /// <summary>
        /// OriginID is the only string here marked Required, so it must be set before saving; the
        /// other columns may stay null.
        /// </summary>
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string OriginID { get; set; }
        
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string GroupID { get; set; }

        [StringLength(50)]
        [Column(TypeName = "NVARCHAR(50)")]
        public string Barcode { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string Cage { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string LocationID { get; set; }

        [StringLength(100)]
        [Column(TypeName = "VARCHAR(100)")]
        public string Position { get; set; }
    }
}
