/*
 * Stores Bio_CompoundAbChain link rows as an AssociatedRecord. Each row requires both a compound
 * ID and an AbChain ID, and an optional Type may label the link.
 */
using Oblatec.Core.DataAccess.Entities;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    /// <summary>
    /// An association between a compound subject and an antibody chain.
    /// </summary>
    [Table("Bio_CompoundAbChain")]
    public class CompoundAbChain : AssociatedRecord
    {
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string CompoundID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string AbChainID { get; set; }

        /// <summary>
        /// Type is not Required, so a link may be stored without a label.
        /// </summary>
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string Type { get; set; }
    }
}
