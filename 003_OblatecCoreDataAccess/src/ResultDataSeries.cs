/*
 * Maps a data series for one subject to Assay_ResultDataSeries, with SubjectID and SubjectClass
 * both required. The series body is kept as NVARCHAR(MAX) text in Content and reaches serializers
 * only through ContentJson.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Oblatec.Core.DataAccess.Entities;

namespace Oblatec.Core.DataAccess
{
    [Table("Assay_ResultDataSeries")]
    public class ResultDataSeries : ResultEntity
    {
        public ResultDataSeries() : base()
        {
            EClass = "ResultDataSeries";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string SubjectID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string SubjectClass { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        [Column(TypeName = "NVARCHAR(MAX)")]
        public string Content { get; set; }

        [NotMapped]
        [Newtonsoft.Json.JsonProperty("content")]
        public Newtonsoft.Json.Linq.JRaw ContentJson
        {
            get
            {
                // Returns the stored text as raw JSON, so stored text [1,2,3] is emitted as an
                // array, not a string. A null Content gives the JSON literal null.
                return (Content != null) ? new Newtonsoft.Json.Linq.JRaw(Content) : new Newtonsoft.Json.Linq.JRaw("null");
            }
            set
            {
                Content = value.ToString();
            }
        }
    }
}
