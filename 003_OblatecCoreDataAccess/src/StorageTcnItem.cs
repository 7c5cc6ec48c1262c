using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    /// <summary>
    /// An association between a storage system transaction and an subject that has been placed into the Storage System.
    /// </summary>
    [Table("PnS_StorageTcnItem")]
    public class StorageTcnItem : AssociatedRecord
    {
        /// <summary>
        /// All three fields are required; SubjectClass names the subject's type because SubjectID
        /// alone does not say which table it refers to.
        /// </summary>
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string TransactionID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string SubjectID { get; set; }

        /// <summary>
        /// Holds a class tag of at most 30 characters, compared against the EClass values set by
        /// entity constructors.
        /// </summary>
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string SubjectClass { get; set; }
    }
}
