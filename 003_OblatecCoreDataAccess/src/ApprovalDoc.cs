/*
 * Stores WFM_ApprovalDoc link rows as an AssociatedRecord that ties an approval ID to a file ID
 * under a Role label. None of the three is marked Required, so any may be null, and each is capped
 * at 30 characters.
 */
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    /// <summary>
    /// SOP or other documents (files) on which approval are based.
    /// </summary>
    [Table("WFM_ApprovalDoc")]
    public class ApprovalDoc : AssociatedRecord
    {
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string ApprovalID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string FileID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string Role { get; set; }
    }
}
