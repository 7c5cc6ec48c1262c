/*
 * Maps Method to WFM_Method and stamps EClass. It holds a required StepType, an optional
 * ResultSubjectClass and three required bool flags.
 */
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("WFM_Method")]
    public class Method : PrimaryEntity
    {

        public Method()
        {
            EClass = "Method";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string StepType { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string ResultSubjectClass { get; set; }

        /// <summary>
        /// These flags are non-nullable bools, so Required always passes and an unset flag is
        /// stored as false.
        /// </summary>
        [Required]
        public bool AllowUnknownFields { get; set; }

        [Required]
        public bool RequireAllSubjectIDs { get; set; }

        [Required]
        public bool AllowNewSubjectIDs { get; set; }
    }
}
