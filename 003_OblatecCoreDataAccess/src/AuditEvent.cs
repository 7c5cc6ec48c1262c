/*
 * Maps Log_AuditEvent rows as a BasicEntity tagged "AuditEvent", recording a type, a level and a
 * free-text report against a subject named by its ID and class name. The structured payload is
 * stored as JSON text in Content and reaches serializers only through ContentJson.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatec.Core.DataAccess.Entities;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("Log_AuditEvent")]
    public class AuditEvent : BasicEntity
    {
        public AuditEvent ()
        {
            EClass = "AuditEvent";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string Type { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string SubjectID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string SubjectClass { get; set; }

        [StringLength(30)]
        [Column(TypeName ="VARCHAR(30)")]
        public string Level { get; set; }

        /// <summary>
        /// No length or column type is set, so the provider's default string mapping applies.
        /// </summary>
        public string Report { get; set; }

        [JsonIgnore]
        [Column(TypeName = "NVARCHAR(MAX)")]
        public string Content { get; set; }

        [NotMapped]
        [JsonProperty("content")]
        public JRaw ContentJson
        {
            // Null Content becomes a JSON null, and any other text is emitted unparsed.
            get { return Content == null ? new JRaw("null") : new JRaw(Content); }
            set { Content = value.ToString(); }
        }
    }
}
