/*
 * Maps a single result value for a subject to Assay_ResultValue, with an optional unit. The value
 * is held as a decimal, float, date-time or text. Group statistics can be stored with it in n,
 * PctCV and Stdev.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Oblatec.Core.DataAccess.Entities;

namespace Oblatec.Core.DataAccess
{
    [Table("Assay_ResultValue")]
    public class ResultValue : ResultEntity
    {
        public ResultValue() : base()
        {
            EClass = "ResultValue";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string SubjectID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string SubjectClass { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string Unit { get; set; }

        //VALUE
        public decimal? ValueDecimal { get; set; }

        /// <summary>
        /// Required even when a numeric or date value is set, so every row carries non-empty text
        /// of at most 200 Unicode characters.
        /// </summary>
        [StringLength(200)]
        [Column(TypeName = "NVARCHAR(200)")]
        [Required]
        public string ValueText { get; set; }
        public double? ValueFloat { get; set; }
        public DateTime? ValueDateTime { get; set; }

        public int? n { get; set; }       // used if group stats
        public double? PctCV { get; set; } // used if group stats
        public double? Stdev { get; set; } // used if group stats
    }
}
