using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatec.Core.DataAccess.Entities;

namespace Oblatec.Core.DataAccess
{
    /// <summary>
    /// Represents an experiment that is conducted as part of a study
    /// </summary>
    /**
    * class {
    *        "name": "Experiment",
    *        "group": "data-access/workflow"
    *      }
    */
    [Table("WFM_Experiment")]
    public class Experiment : PrimaryEntity
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public Experiment()
        {
            // EClass records the type name on the entity. Lower-cased, this value matches the
            // "experiment" branch of FetchEntity, so the two should be changed together.
            EClass = "Experiment";
        }

        /// <summary>
        /// ID of the parent entity 
        /// </summary>
        /**
        * field {
        *        "name": "ParentID",
        *        "type": "string",
        *        "required": false,
        *        "initializer": null
        *      }
        */
        [Column(TypeName = "VARCHAR(30)")]
        [StringLength(30)]        
        public string ParentID { get; set; }

        /// <summary>
        /// Optional Id for a lab menory book that allow cross reference
        /// </summary>
        /**
        * field {
        *        "name": "ElnNo",
        *        "type": "string",
        *        "required": false,
        *        "initializer": null
        *      }
        */
        [Column(TypeName = "VARCHAR(30)")]
        [StringLength(30)]
        public string ElnNo { get; set; }
        /// <summary>
        /// ID of the study that this experiment plan is part of
        /// </summary>
        /**
        * field {
        *        "name": "StudyNo",
        *        "type": "string",
        *        "required": false,
        *        "initializer": null
        *      }
        */
        [Column(TypeName = "VARCHAR(30)")]
        [StringLength(30)]
        public string StudyNo { get; set; }

        /// <summary>
        /// Identifier of the scientist-in-charge who authored the experiment plan
        /// </summary>
        /**
        * field {
        *        "name": "ScientistID",
        *        "type": "string",
        *        "required": false,
        *        "initializer": null
        *          }
        */
        [Column(TypeName = "VARCHAR(30)")]
        [StringLength(30)]
        public string ScientistID { get; set; }
        /// <summary>
        /// Identifier of the principal scientist responsible for data analysis
        /// </summary>
        /**
        * field {
        *        "name": "AnalystID",
        *        "type": "string",
        *        "required": false,
        *        "initializer": null
        *          }
        */
        [Column(TypeName = "VARCHAR(30)")]
        [StringLength(30)]
        public string AnalystID { get; set; }
        /// <summary>
        /// Flag indicating whether the experiment plan has been approved
        /// </summary>
        /**
        * field {
        *        "name": "Approved",
        *        "type": "bool",
        *        "required": true,
        *        "initializer": null
        *          }
        */
        [Required]
        public  bool Approved { get; set; }

        /// <summary>
        /// Experimental setup details as a JSON document with the backing property 'Setup'
        /// </summary>
        /**
        * field {
        *        "name": "SetupJson",
        *        "type": "JRaw",
        *        "required": false,
        *        "initializer": null
        *      }
        */
        [NotMapped]
        [JsonProperty("setup")]
        public JRaw SetupJson
        {
            // The stored Setup text is wrapped as raw JSON without being parsed, so it is emitted
            // into the serialized output exactly as stored. If that text is not valid JSON, the
            // output document is broken rather than an error being raised here. A null Setup is
            // written as the JSON literal null, so the "setup" key is always present in the
            // output.
            get => (Setup != null) ? new JRaw(Setup) : new JRaw("null");
            // The incoming token is turned back into text for storage. A null value throws a
            // NullReferenceException here, because ToString is called on it before anything is
            // stored.
            set => Setup = value.ToString();
        }

        /// <summary>
        /// Experimental setup details as a JSON document; use SetupJson to get a proper JSON document
        /// </summary>
        /**
        * field {
        *        "name": "Setup",
        *        "type": "string",
        *        "required": false,
        *        "initializer": null
        *          }
        */
        [Column(TypeName = "NVARCHAR(MAX)")]
        [JsonIgnore]
        public string Setup { get; set; }



        /// <summary>
        /// Child relationships of the experiment
        /// </summary>
        [NotMapped]
        public List<EntityParent> Children { get; set; }

        /// <summary>
        /// Date and time recorded  for the start of execution
        /// </summary>
        /**
        * field {
        *        "name": "DateStarted",
        *        "type": "DateTime?",
        *        "required": false,
        *        "initializer": null
        *      }
        */
        public DateTime? DateStarted { get; set; }
        /// <summary>
        /// Date,time of completion of the experiment
        /// </summary>
        /**
        * field {
        *        "name": "DateCompleted",
        *        "type": "DateTime?",
        *        "required": false,
        *        "initializer": null
        *          }
        */

        public DateTime? DateCompleted { get; set; }
        /// <summary>
        /// An optional date for cancellation to calculate aging - when the experiment was cancelled
        /// </summary>
        /**
        * field {
        *        "name": "DateCanceled",
        *        "type": "DateTime?",
        *        "required": false,
        *        "initializer": null
        *          }
        */
        public DateTime? DateCanceled { get; set; }

        /// <summary>
        /// The Id of the SOP that the experiment was derived from
        /// </summary>
        /**
        * field {
        *        "name": "SOPID",
        *        "type": "string",
        *        "required": false,
        *        "initializer": null
        *          }
        */
        [Column(TypeName = "VARCHAR(30)")]
        [StringLength(30)]
        public string SOPID { get; set; }
        /// <summary>
        /// The version of the SOP that this refers to for changes in the future
        /// </summary>
        /**
        * field {
        *        "name": "SOPVersion",
        *        "type": "string",
        *        "required": false,
        *        "initializer": null
        *      }
        */
         [Column(TypeName = "VARCHAR(10)")]
        [StringLength(10)]
        public string SOPVersion { get; set; }
        /// <summary>
        /// The id of the Template that this is based on
        /// </summary>
        /**
        * field {
        *        "name": "TemplateID",
        *        "type": "string",
        *        "required": false,
        *        "initializer": null
        *          }
        */
        [Column(TypeName = "VARCHAR(30)")]
        [StringLength(30)]
        public string TemplateID { get; set; }



    }
}
