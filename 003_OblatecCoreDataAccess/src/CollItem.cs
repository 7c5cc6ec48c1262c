/*
 * Maps Core_CollItem rows, an AssociatedRecord that places one entity, named by its ID and its
 * class name, into the collection given by CollectionID.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Oblatec.Core.DataAccess.Entities;

namespace Oblatec.Core.DataAccess
{
    [Table("Core_CollItem")]
    public class CollItem : AssociatedRecord
    {
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string CollectionID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string EntityID { get; set; }

        /// <summary>
        /// All three columns are required, so no item can be stored with only part of its link.
        /// </summary>
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string EntityClass { get; set; }
    }
}
