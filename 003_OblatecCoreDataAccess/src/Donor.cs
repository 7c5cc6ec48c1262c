/*
 * Maps PnS_Donor rows as a PrimaryEntity tagged "Donor", with an optional species code and a
 * Unicode source text of up to 100 characters.
 */
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("PnS_Donor")]
    public class Donor : PrimaryEntity
    {
        public Donor ()
        {
            EClass = "Donor";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string Species { get; set; }

        [StringLength(100)]
        [Column(TypeName = "NVARCHAR(100)")]
        public string Source { get; set; }

    }
}
