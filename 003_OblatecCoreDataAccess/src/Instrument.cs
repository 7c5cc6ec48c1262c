/*
 * Maps an instrument to the PnS_Instrument table as a barcoded entity with an optional barcode,
 * location ID and free-text position; the constructor sets EClass to "Instrument".
 */
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("PnS_Instrument")]
    public class Instrument : PrimaryEntity, IBarcodedEntity
    {
        public Instrument()
        {
            EClass = "Instrument";
        }

        [StringLength(50)]
        [Column(TypeName = "NVARCHAR(50)")]
        public string Barcode { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string LocationID { get; set; }

        [StringLength(100)]
        [Column(TypeName = "VARCHAR(100)")]
        public string Position { get; set; }
    }
}
