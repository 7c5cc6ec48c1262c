/*
 * Maps a per-animal measured value to the Assay_ResultAnimalValue table. It names the animal,
 * group and cage, and times the value by date, date-time, day or hour, all optional. The value
 * itself may be held as a decimal, a float or text, and only ValueText is required.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Oblatec.Core.DataAccess.Entities;

namespace Oblatec.Core.DataAccess
{
    [Table("Assay_ResultAnimalValue")]
    public class ResultAnimalValue : ResultEntity
    {
        public ResultAnimalValue() : base()
        {
            EClass = "ResultAnimalValue";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string AnimalID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string GroupID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string Cage { get; set; }

        public DateTime? Date { get; set; }
        public DateTime? DateTime { get; set; }
        public int? Day { get; set; }
        public int? Hour { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string Unit { get; set; }

        //VALUE
        public decimal? ValueDecimal { get; set; }

        /// <summary>
        /// NVARCHAR(200) holds Unicode text, unlike the VARCHAR identifier columns. Required means
        /// validation rejects null or empty text even when a numeric value is also set.
        /// </summary>
        [StringLength(200)]
        [Column(TypeName = "NVARCHAR(200)")]
        [Required]
        public string ValueText { get; set; }
        public double? ValueFloat { get; set; }
    }
}
