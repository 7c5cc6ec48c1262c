/*
 * Maps Core_UserPreferences rows as a BasicEntity tagged "UserPreferences". Its only own column,
 * Content, holds JSON text hidden from serializers and emitted as raw JSON under "content" through
 * ContentJson.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("Core_UserPreferences")]
    public class UserPreferences : BasicEntity
    {
        public UserPreferences ()
        {
            EClass = "UserPreferences";
        }

        [JsonIgnore]
        [Column(TypeName = "NVARCHAR(MAX)")]
        public string Content { get; set; }

        [NotMapped]
        [JsonProperty("content")]
        public JRaw ContentJson
        {
            // A null column gives a JSON null.
            get { return Content == null ? new JRaw("null") : new JRaw(Content); }
            set { Content = value.ToString(); }
        }
    }
}
