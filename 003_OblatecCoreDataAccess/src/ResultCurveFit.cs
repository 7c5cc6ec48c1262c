/*
 * Maps a curve-fit result for one subject to Assay_ResultCurveFit, recording the optional data
 * series, the model name and version, and the fit output. The fit output is stored as text in
 * FitResult but reaches JSON only through FitResultJson, which emits it unquoted.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Oblatec.Core.DataAccess.Entities;

namespace Oblatec.Core.DataAccess
{
    [Table("Assay_ResultCurveFit")]
    public class ResultCurveFit : ResultEntity
    {
        public ResultCurveFit() : base()
        {
            EClass = "ResultCurveFit";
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
        public string DataSeriesID { get; set; }

        /// <summary>
        /// Hidden from JSON so the text is not serialized as a quoted string alongside
        /// FitResultJson.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [Column(TypeName = "NVARCHAR(MAX)")]
        public string FitResult { get; set; }

        [NotMapped]
        [Newtonsoft.Json.JsonProperty("fitResult")]
        public Newtonsoft.Json.Linq.JRaw FitResultJson
        {
            get
            {
                // Wraps the stored text as raw JSON, so text holding {"slope":2} is written out as
                // that object rather than as a string. A null column is written as the JSON
                // literal null. Any text stored here must already be valid JSON.
                return (FitResult != null) ? new Newtonsoft.Json.Linq.JRaw(FitResult) : new Newtonsoft.Json.Linq.JRaw("null");
            }
            set
            {
                // Stores the token's text form in the column.
                FitResult = value.ToString();
            }
        }

        [StringLength(100)]
        [Column(TypeName = "NVARCHAR(100)")]
        public string Model { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string ModelVersion { get; set; }
    }
}
