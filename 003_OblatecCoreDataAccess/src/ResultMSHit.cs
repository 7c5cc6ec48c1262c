/*
 * Maps one MS hit to AppMS_ResultMSHit. A hit holds a compound identity with its class, chain
 * length and double bonds, quality labels, and numeric measures such as retention time, detection
 * limit and precision figures. Every number is a nullable double or int, so a hit can be stored
 * with only the values that are available.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Oblatec.Core.DataAccess.Entities;

namespace Oblatec.Core.DataAccess
{
    [Table("AppMS_ResultMSHit")]
    public class ResultMSHit : ResultEntity
    {
        public ResultMSHit() : base()
        {
            EClass = "ResultMSHit";
        }

        /// <summary>
        /// Description is VARCHAR and so non-Unicode, while InternalStandard and IdentityElements
        /// are NVARCHAR.
        /// </summary>
        [StringLength(100)]
        [Column(TypeName = "VARCHAR(100)")]
        public string Description { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string Quality { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string CompoundID { get; set; }

        public double? DescriptivePower { get; set; }
        public double? PrecisionPct { get; set; }
        public double? PrecisionArea { get; set; }
        public double? PrecisionQuantified { get; set; }
        public double? MoverZ { get; set; }
        public double? RetentionTime { get; set; }
        public double? RSquared { get; set; }

        [StringLength(100)]
        [Column(TypeName = "NVARCHAR(100)")]
        public string InternalStandard { get; set; }

        public double? LimitOfDetection { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string Unit { get; set; }

        /// <summary>
        /// Nullable integers, and nothing here ties them to CompoundClass.
        /// </summary>
        public int? ChainLength { get; set; }
        public int? DoubleBonds { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string CompoundClass { get; set; }

        [StringLength(200)]
        [Column(TypeName = "NVARCHAR(200)")]
        public string IdentityElements { get; set; }
    }
}
