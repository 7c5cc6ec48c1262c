/*
 * Maps Core_Template rows as a PrimaryEntity tagged "Template". It has a required integer
 * ExternalVersion and a required AccessScope, an optional ParentID, and JSON content stored as
 * text and serialized through ContentJson. Template_Department rows link a template to departments
 * through TemplateID.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("Core_Template")]
    public class Template : PrimaryEntity
    {
        public Template ()
        {
            EClass = "Template";
        }

        [Required]
        public int ExternalVersion { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string ParentID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string AccessScope { get; set; }

        [JsonIgnore]
        [Column(TypeName = "NVARCHAR(MAX)")]
        public string Content { get; set; }

        [NotMapped]
        [JsonProperty("content")]
        public JRaw ContentJson
        {
            // Null Content becomes a JSON null, and other text passes through unparsed.
            get { return Content == null ? new JRaw("null") : new JRaw(Content); }
            set { Content = value.ToString(); }
        }
    }
}
