/*
 * Maps a storage location to the PnS_Location table as a barcoded entity. Each location must name
 * a StorageSystemID and may also carry a LocationID, a position, a hierarchy string and a tag.
 */
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("PnS_Location")]
    public class Location : PrimaryEntity, IBarcodedEntity
    {
        public Location()
        {
            EClass = "Location";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string StorageSystemID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string LocationID { get; set; }

        [StringLength(100)]
        [Column(TypeName = "VARCHAR(100)")]
        public string Position { get; set; }

        [StringLength(100)]
        [Column(TypeName = "VARCHAR(100)")]
        public string StorageHierarchy { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string HierarchyTag { get; set; }

        [StringLength(50)]
        [Column(TypeName = "NVARCHAR(50)")]
        public string Barcode { get; set; }

        /// <summary>
        /// Nullable, so a location can be saved with no capacity at all, which is distinct from a
        /// capacity of zero.
        /// </summary>
        public int? Capacity { get; set; }
    }
}
