/*
 * Maps a FACS tube result to AppFACS_ResultFACSTube, holding its sample, assay name, date, and
 * begin and end times, all optional.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Oblatec.Core.DataAccess.Entities;

namespace Oblatec.Core.DataAccess
{
    [Table("AppFACS_ResultFACSTube")]
    public class ResultFACSTube : ResultEntity
    {
        public ResultFACSTube() : base()
        {
            EClass = "ResultFACSTube";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string SampleID { get; set; }

        [StringLength(100)]
        [Column(TypeName = "NVARCHAR(100)")]
        public string AssayName { get; set; }

        public DateTime? Date { get; set; }

        public DateTime? DtiBegin { get; set; }
        public DateTime? DtiEnd { get; set; }
        /// <summary>
        /// A whole number in the unit named by the _nl suffix, so fractions of that unit cannot be
        /// stored.
        /// </summary>
        public int? VolumeAcquired_nl { get; set; }
    }
}
