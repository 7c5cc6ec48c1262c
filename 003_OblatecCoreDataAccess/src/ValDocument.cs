/*
 * Maps a ValDocument to SciQu_ValDocument as a PrimaryEntity whose only own column is an optional
 * 30-character ProjectID, with EClass set to its class name.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Oblatec.Core.DataAccess.Entities;

namespace Oblatec.Core.DataAccess
{
    [Table("SciQu_ValDocument")]
    public class ValDocument : PrimaryEntity
    {
        public ValDocument() : base()
        {
            EClass = "ValDocument";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string ProjectID { get; set; }
    }
}
