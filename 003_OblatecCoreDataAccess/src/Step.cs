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
    /// Represents a step that is conducted as part of an experiment
    /// </summary>
    /**
    * class {
    *        "name": "Step",
    *        "group": "data-access/workflow"
    *      }
    */
    [Table("WFM_Step")]
   
    public class Step : PrimaryEntity
    {
        /// <summary>
        /// Constructor for the class
        /// </summary>
        public Step()
        {
            // Lower-cased, this value matches the "step" branch of FetchEntity, so the two should
            // be changed together.
            EClass = "Step";
        }


        /// <summary>
        /// The ID of the parent entity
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
        /// The ID of the experiment this step belongs to
        /// </summary>
        /**
        * field {
        *        "name": "ExperimentID",
        *        "type": "string",
        *        "required": false,
        *        "initializer": null
        *          }
        */
        [Column(TypeName = "VARCHAR(30)")]
        [StringLength(30)]
        public string ExperimentID { get; set; }

        /// <summary>
        /// Identifier of the analyst responsible for the step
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
        /// TID of the instrument where the step will be or was conducted
        /// </summary>
        /**
        * field {
        *        "name": "LocationID",
        *        "type": "string",
        *        "required": false,
        *        "initializer": null
        *      }
        */
        [Column(TypeName = "VARCHAR(30)")]
        [StringLength(30)]
        public string LocationID { get; set; }
        /// <summary>
        /// Experimental setup details as a JSON document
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
            // Same rule as Experiment.SetupJson. The stored text goes out as raw JSON with no
            // parsing or validation, and a null Setup is serialized as the literal null.
            get => (Setup != null) ? new JRaw(Setup) : new JRaw("null");
            // A null JRaw throws a NullReferenceException here, because ToString is called on it
            // before the value reaches Setup.
            set => Setup = value.ToString();
        }

        /// <summary>
        /// Child relationships of the step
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
        *          }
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
        *      }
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
        *          }
        */
        [Column(TypeName = "VARCHAR(10)")]
        [StringLength(10)]
        public string SOPVersion { get; set; }
        /// <summary>
        /// The id of the Method that this is based on
        /// </summary>
        /**
        * field {
        *        "name": "MethodID",
        *        "type": "string",
        *        "required": false,
        *        "initializer": null
        *          }
        */
        [Column(TypeName = "VARCHAR(30)")]
        [StringLength(30)]
        public string MethodID { get; set; }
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
