/*
 * Maps Request to WFM_Request and stamps EClass. A request requires an inbox ID and a sender ID,
 * and may name a recipient, customer, origin experiment and origin step. Four optional dates mark
 * its progress. Payload is raw text that JSON skips, and it is published through PayloadJson as
 * embedded JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatec.Core.DataAccess.Entities;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("WFM_Request")]
    public class Request : PrimaryEntity
    {
        public Request()
        {
            EClass = "Request";
        }
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string InboxID { get; set; }

        
        [JsonIgnore]
        [Column(TypeName = "NVARCHAR(MAX)")]
        public string Payload { get; set; }

        [NotMapped]
        [JsonProperty("payload")]
        public JRaw PayloadJson
        {
            get
            {
                // A null Payload serializes as the JSON literal null. Text such as {"n":2} is
                // emitted as an object.
                if (Payload != null)
                    return new JRaw(Payload);
                else
                    return new JRaw("null");
            }
            set
            {
                // Assigning PayloadJson overwrites Payload with the token's text form.
                Payload = value.ToString();
            }
        }
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string RecipientID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string SentByID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string CustomerID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string OriginExperimentID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string OriginStepID { get; set; }

        /// <summary>
        /// The sent, received, in-progress and completed dates are all nullable and independent.
        /// Nothing here fills one from another or checks their order.
        /// </summary>
        public DateTime? DateSent { get; set; }

        public DateTime? DateReceived { get; set; }

        public DateTime? DateInProgress { get; set; }


        public DateTime? DateCompleted { get; set; }
    }
}
