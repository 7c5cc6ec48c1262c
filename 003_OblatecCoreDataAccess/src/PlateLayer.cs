/*
 * Maps PlateLayer to PnS_PlateLayer and stamps EClass. Each layer requires a plate ID and may name
 * a result set and a template layer. Its Content is raw text that JSON skips, and it is exposed
 * through ContentJson as embedded JSON. ValueType and Unit are optional labels stored beside it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatec.Core.DataAccess.Entities;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    /// <summary>
    /// Primary entity for the layout information about tubes and wells placement on plates and racks.
    /// </summary>
    [Table("PnS_PlateLayer")]
    public class PlateLayer : PrimaryEntity
    {
        public PlateLayer()
        {
            EClass = "PlateLayer";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string PlateID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string ResultSetID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string TemplatePlateLayerID { get; set; }

        [JsonIgnore]
        [Column(TypeName = "NVARCHAR(MAX)")]
        public string Content { get; set; }

        [NotMapped]
        [JsonProperty("content")]
        public JRaw ContentJson
        {
            get
            {
                // A null Content serializes as JSON null. Stored text like [[1,2],[3,4]] is
                // emitted as a nested array rather than a string.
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

        /// <summary>
        /// ValueType and Unit are optional 30-character labels. Nothing in this class checks them
        /// against Content.
        /// </summary>
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string ValueType { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string Unit { get; set; }
    }
}
