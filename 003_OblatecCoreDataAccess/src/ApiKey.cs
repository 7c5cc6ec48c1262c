/*
 * Maps MD_ApiKey rows as a PrimaryEntity tagged "ApiKey". The scopes are kept in the database as
 * JSON text and reach JSON clients as an embedded value through ScopesJson.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Oblatec.Core.DataAccess.Entities;

namespace Oblatec.Core.DataAccess
{
    [Table ("MD_ApiKey")]
    public class ApiKey : PrimaryEntity
    {
        public ApiKey ()
        {
            EClass = "ApiKey";
        }

        [JsonIgnore]
        [Column(TypeName = "NVARCHAR(MAX)")]
        public string Scopes { get; set; }

        [NotMapped]
        [JsonProperty("scopes")]
        public JRaw ScopesJson
        {
            // A null column yields a JSON null token, and any other stored text is written out
            // verbatim, so it must already be valid JSON.
            get { return Scopes == null ? new JRaw("null") : new JRaw(Scopes); }
            set { Scopes = value.ToString(); }
        }

        [Required]
        public string HashedKey { get; set; }

        [Required]
        public int ExpireDays { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string AuthorizeAs { get; set; }
    }
}
