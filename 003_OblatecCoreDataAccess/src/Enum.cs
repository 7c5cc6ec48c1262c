/*
 * Maps Core_Enum rows, labelled values grouped by category, and implements IDataRow directly
 * instead of deriving from an entity base class.
 */
using System;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Microsoft.EntityFrameworkCore;
using Oblatec.Core.DataAccess.Entities;
using Oblatec.Core.Infrastructure;

namespace Oblatec.Core.DataAccess
{
    [Table("Core_Enum")]
    [PrimaryKey(nameof(Category), nameof(Value))]
    public class Enum : IDataRow
    {
        /// <summary>
        /// Category and Value together are the key, so a category holds many values.
        /// </summary>
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string Category { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string Value { get; set; }

        /// <summary>
        /// Label and Description have no length limit or column type, so the provider's default
        /// string mapping applies.
        /// </summary>
        public string Label { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Both audit hooks are empty because these rows carry no creator or modifier stamps.
        /// </summary>
        public void CreatedAudit (CurrentUser currentUser)
        {
        }

        public void ModifiedAudit (CurrentUser currentUser)
        {
        }
    }
}
