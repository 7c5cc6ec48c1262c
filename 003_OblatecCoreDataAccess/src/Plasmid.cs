/*
 * Maps Plasmid to Bio_Plasmid and stamps EClass. It holds an optional origin ID and antibiotic,
 * each up to 30 VARCHAR characters, and a Content text.
 */
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("Bio_Plasmid")]
    public class Plasmid : PrimaryEntity
    {
        public Plasmid()
        {
            EClass = "Plasmid";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string OriginID { get; set; }

        /// <summary>
        /// Content alone uses NVARCHAR, so it keeps Unicode text. It is capped at 100 characters.
        /// </summary>
        [StringLength(100)]
        [Column(TypeName = "NVARCHAR(100)")]
        public string Content { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string Antibiotic { get; set; }
    }
}
