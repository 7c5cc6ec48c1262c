/*
 * Maps ProcessSetup to WFM_ProcessSetup and stamps EClass. Each row requires a process ID and
 * process class. Its Content is raw text that JSON skips, and it is published through ContentJson,
 * which embeds the text unquoted as JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("WFM_ProcessSetup")]
    public class ProcessSetup : PrimaryEntity
    {
        public ProcessSetup()
        {
            EClass = "ProcessSetup";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string ProcessID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string ProcessClass { get; set; }

        [JsonIgnore]
        [Column(TypeName = "NVARCHAR(MAX)")]
        public string Content { get; set; }

        [NotMapped]
        [JsonProperty("content")]
        public JRaw ContentJson
        {
            get
            {
                // A null Content yields the JSON literal null. Text like {"temp":37} is emitted as
                // an object.
                if (Content != null)
                    return new JRaw(Content);
                else
                    return new JRaw("null");
            }
            set
            {
                // Assigning ContentJson overwrites Content with the token's text form.
                Content = value.ToString();
            }
        }
    }
}
