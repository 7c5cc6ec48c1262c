/*
 * Maps Core_Collection rows as a PrimaryEntity tagged "Collection" with an optional OriginID.
 * CollItem rows refer to a collection through their CollectionID.
 */
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("Core_Collection")]
    public class Collection : PrimaryEntity
    {
        public Collection ()
        {
            EClass = "Collection";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string OriginID { get; set; }
    }
}
