/*
 * Records one signature on an approval in WFM_ApprovalSignature, with required approval, user and
 * role IDs, a UTC timestamp, and optional statement and notes. The signature is stored as raw text
 * in DigitalSignature, which JSON skips. It reaches JSON only through DigitalSignatureJson, which
 * embeds that text unquoted.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatec.Core.DataAccess.Entities;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("WFM_ApprovalSignature")]
    public class ApprovalSignature : AssociatedRecord
    {
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string ApprovalID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string UserID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string Role { get; set; }

        [Required]
        public DateTime UtcApproved { get; set; }

        public string Statement { get; set; }

        public string Notes { get; set; }

        [JsonIgnore]
        [Column(TypeName = "NVARCHAR(MAX)")]
        public string DigitalSignature { get; set; }
        [NotMapped]
        [JsonProperty("digitalSignature")]
        public JRaw DigitalSignatureJson
        {
            get
            {
                // A null column comes out as the JSON literal null, not as a missing property.
                // Stored text such as {"k":1} is emitted as an object rather than a quoted string.
                if(DigitalSignature != null)
                    return new JRaw(DigitalSignature);
                else
                    return new JRaw("null");
            }
            set
            {
                // Assigning DigitalSignatureJson overwrites DigitalSignature with the token's text
                // form.
                DigitalSignature = value.ToString();
            }
        }
    }
}
