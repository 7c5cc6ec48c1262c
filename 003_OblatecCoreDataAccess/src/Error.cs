/*
 * Maps Log_Error rows as a BasicEntity tagged "Error", with a required severity and type, an
 * optional component and URL, and free-text steps, expected and observed results and description.
 * Structured details are kept as JSON text in Content and serialized as a nested value through
 * ContentJson.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatec.Core.DataAccess.Entities;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("Log_Error")]
    public class Error : BasicEntity
    {
        public Error ()
        {
            EClass = "Error";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string Severity { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string Type { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string Component { get; set; }

        [JsonIgnore]
        [Column(TypeName = "NVARCHAR(MAX)")]
        public string Content { get; set; }

        [NotMapped]
        [JsonProperty("content")]
        public JRaw ContentJson
        {
            // Null Content serializes as a JSON null. Any other text is written unparsed, so it
            // must be valid JSON.
            get { return Content == null ? new JRaw("null") : new JRaw(Content); }
            set { Content = value.ToString(); }
        }

        [StringLength(200)]
        [Column(TypeName = "NVARCHAR(200)")]
        public string URL { get; set; }

        /// <summary>
        /// These four text fields have no length limit or column type, so the provider's default
        /// string mapping applies.
        /// </summary>
        public string Steps { get; set; }

        public string Expected { get; set; }

        public string Observed { get; set; }

        public string Description { get; set; }
    }
}
