/*
 * Maps Core_Option rows as a PrimaryEntity tagged "Option". It holds a required text value of up
 * to 200 Unicode characters, optional decimal and date values, and a JSON payload stored as text
 * in Content and serialized through ContentJson.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatec.Core.DataAccess.Entities;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("Core_Option")]
    public class Option : PrimaryEntity
    {
        public Option ()
        {
            EClass = "Option";
        }

        [StringLength(200)]
        [Column(TypeName = "NVARCHAR(200)")]
        [Required]
        public string ValueText { get; set; }

        public decimal? ValueDecimal { get; set; }

        public DateTime? ValueDate { get; set; }

        [JsonIgnore]
        [Column(TypeName = "NVARCHAR(MAX)")]
        public string Content { get; set; }

        [NotMapped]
        [JsonProperty("content")]
        public JRaw ContentJson
        {
            // A null Content comes out as a JSON null, and any other text is passed through
            // unparsed.
            get { return Content == null ? new JRaw("null") : new JRaw(Content); }
            set { Content = value.ToString(); }
        }

    }
}
