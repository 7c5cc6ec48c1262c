/*
 * Maps a stored image to Assay_ResultImage, with its format and a description. It points at the
 * subject and at the result it belongs to through pairs of ID and class-name columns. The image
 * bytes are held in ImageData.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Oblatec.Core.DataAccess.Entities;

namespace Oblatec.Core.DataAccess
{
    [Table("Assay_ResultImage")]
    public class ResultImage : ResultEntity
    {
        public ResultImage() : base()
        {
            EClass = "ResultImage";
        }

        [StringLength(100)]
        [Column(TypeName = "NVARCHAR(100)")]
        public string Description { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string SubjectID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string SubjectClass { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string ResultID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string ResultClass { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string Format { get; set; }

        /// <summary>
        /// A byte array with no size or column type given here, so its database type comes from the
        /// mapping convention.
        /// </summary>
        public byte[] ImageData { get; set; }
    }
}
