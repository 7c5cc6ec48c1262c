/*
 * Maps PnS_AnimalType rows as a PrimaryEntity tagged "AnimalType", with an optional species code
 * and strain name.
 */
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("PnS_AnimalType")]
    public class AnimalType : PrimaryEntity
    {
        public AnimalType ()
        {
            EClass = "AnimalType";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string Species { get; set; }

        /// <summary>
        /// NVARCHAR rather than VARCHAR, so the strain may hold Unicode text of up to 100
        /// characters.
        /// </summary>
        [StringLength(100)]
        [Column(TypeName = "NVARCHAR(100)")]
        public string Strain { get; set; }
    }
}
