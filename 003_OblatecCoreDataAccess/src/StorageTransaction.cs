/*
 * Maps StorageTransaction to PnS_StorageTransaction, stamping EClass and requiring a location ID
 * and a timestamp.
 */
using Oblatec.Core.DataAccess.Entities;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("PnS_StorageTransaction")]
    public class StorageTransaction : PrimaryEntity
    {
        public StorageTransaction()
        {
            EClass = "StorageTransaction";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string LocationID { get; set; }

        /// <summary>
        /// Dti is a non-nullable DateTime, so Required always passes and an unset value stays
        /// default(DateTime).
        /// </summary>
        [Required]
        public DateTime Dti { get; set; }
    }
}
