/*
 * Maps BioSequence to Bio_BioSequence and stamps EClass. SeqData is Required but has no length or
 * column-type limit.
 */
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("Bio_BioSequence")]
    public class BioSequence : PrimaryEntity
    {
        public BioSequence()
        {
            EClass = "BioSequence";
        }

        [Required]
        public string SeqData { get; set; }
    }
}
