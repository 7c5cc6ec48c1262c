using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json.Linq;
using Oblatec.Core.DataAccess.Entities;
using Newtonsoft.Json;
using Oblatec.Core.Infrastructure;

namespace Oblatec.Core.DataAccess
{
    /// <summary>
    /// Represents a set of results from an experiment
    /// </summary>
    /**
    * class {
    *        "name": "ResultSet",
    *        "group": "data-access/assay"
    *      }
    */
    [Table("Assay_ResultSet")]
    public class ResultSet : PrimaryEntity
    {
        /// <summary>
        /// Lower-cased, this value matches the "resultset" branch of FetchEntity, so the two should
        /// be changed together.
        /// </summary>
        public ResultSet()
        {
            EClass = "ResultSet";
        }
        /// <summary>
        /// Identifier of the originating experiment
        /// </summary>
        /**
        * field {
        *        "name": "OriginID",
        *        "type": "string",
        *        "required": true,
        *        "initializer": null
        *      }
        */
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        [StringLength(30)]
        public string OriginID { get; set; }

        /// <summary>
        /// The last Group of instances of this result
        /// </summary>
        /**
        * field {
        *        "name": "LatestGroup",
        *        "type": "int",
        *        "required": true,
        *        "initializer": null
        *      }
        */
        [Required]
        public int LatestGroup { get; set; }


        /// <summary>
        /// Flag indicating whether the data has been finalized and published
        /// </summary>
        /**
        * field {
        *        "name": "Published",
        *        "type": "bool",
        *        "required": true,
        *        "initializer": null
        *      }
        */
        [Required]
        public bool Published { get; set; }
        /// <summary>
        /// Flag indicating whether the result has been approved
        /// </summary>
        /**
        * field {
        *        "name": "Approved",
        *        "type": "bool",
        *        "required": true,
        *        "initializer": null
        *      }
        */
        [Required]
        public bool Approved { get; set; }

        /// <summary>
        /// Configuration/setup of the result generation in Json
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
            // Raw pass-through of the stored Setup text, with no parsing. A null Setup is
            // serialized as the literal null.
            get => (Setup != null) ? new JRaw(Setup) : new JRaw("null");
            // A null JRaw throws a NullReferenceException here, because ToString is called on it
            // before the value reaches Setup.
            set => Setup = value.ToString();
        }

        /// <summary>
        /// Configuration/setup of the result generation in Json with the backing property 'Setup'
        /// </summary>
        /**
        * field {
        *        "name": "Setup",
        *        "type": "string",
        *        "required": false,
        *        "initializer": null
        *      }
        */
        [Column(TypeName = "NVARCHAR(MAX)")]
        [JsonIgnore]
        public string Setup { get; set; }

        /// <summary>
        /// Child objects used for bulk saving
        /// </summary>
        /**
         * field {
         *       "name": "Parents",
         *       "type": "List<ResultSetParent>",
         *       "required": false,
         *       "initializer": null
         *     }
         */
        [NotMapped]
        public List<ResultSetParent> Parents { get; set; }

        /// <summary>
        /// Child objects used for bulk saving
        /// </summary>
        /**
        * field {
        *       "name": "Children",
        *       "type": "List<ResultSetParent>",
        *       "required": false,
        *       "initializer": null
        *     }
        */
        [NotMapped]
        public List<ResultSetParent> Children { get; set; }

        /// <summary>
        /// On creation, the group counter is reset to 1 whatever value the caller supplied, so a
        /// new result set always starts at group 1.
        /// </summary>
        public override void CreatedAudit(CurrentUser currentUser)
        {
            // Set before the base audit runs, so LatestGroup already reads 1 while the base
            // implementation executes.
            LatestGroup = 1;
            base.CreatedAudit(currentUser);
        }
    }

}
