/*
 * Maps CellClone to Bio_CellClone, stamping EClass in the constructor and storing an optional
 * OriginID of up to 30 non-Unicode characters.
 */
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("Bio_CellClone")]
    public class CellClone : PrimaryEntity
    {
        public CellClone()
        {
            EClass = "CellClone";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string OriginID { get; set; }
    }
}
