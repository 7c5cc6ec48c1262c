/*
 * Maps Core_Sequence rows, one counter for each string ID. Each row holds the next value as a
 * long, an optional prefix and a required minimum digit count. It implements IDataRow directly.
 */
using System.Transactions;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Oblatec.Core.DataAccess.Entities;
using Oblatec.Core.Infrastructure;

namespace Oblatec.Core.DataAccess
{
    [Table("Core_Sequence")]
    public class Sequence : IDataRow
    {
        [Key]
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string ID { get; set; }

        [Required]
        public long NextValue { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string Prefix { get; set; }

        [Required]
        public int MinDigits { get; set; }

        /// <summary>
        /// Both audit hooks are empty, since the row carries no creator or modifier stamps.
        /// </summary>
        public void CreatedAudit (CurrentUser currentUser)
        {
        }

        public void ModifiedAudit (CurrentUser currentUser)
        {
        }
    }
}
