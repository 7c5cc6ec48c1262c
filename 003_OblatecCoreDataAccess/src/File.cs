using Newtonsoft.Json;
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    /// <summary>
    /// An entity that manages the attachment of a file to an entity.
    /// </summary>
    [Table("Core_File")]
    public class File : PrimaryEntity
    {
        /// <summary>
        /// The file bytes are not stored in this table and are never serialized. Callers fill
        /// Content only when needed.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public byte[] Content { get; set; }

        public File()
        {
            EClass = "File";
        }

        /// <summary>
        /// SubjectClass and SubjectID together identify the entity this file is attached to.
        /// SubjectClass takes an EClass value such as "Sample".
        /// </summary>
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string SubjectClass { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string SubjectID { get; set; }

        /// <summary>
        /// Each set of File attachments for a Result may have a unique ID to
        /// collate them into specific groups needed by an export.
        /// </summary>
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string ResultSetID { get; set; }

        /// <summary>
        /// Used to obtain wells in a plate.
        /// </summary>
        public string Position { get; set; }

        public string Folder { get; set; }

        /// <summary>
        /// MediaType allows up to 130 characters so that longer MIME types with parameters fit.
        /// </summary>
        [StringLength(130)]
        [Column(TypeName = "VARCHAR(130)")]
        [Required]
        public string MediaType { get; set; }

        /// <summary>
        /// Size is a long, so files over 2 GB fit.
        /// </summary>
        [Required]
        public long Size { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string Encoding { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string Syntax { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string Semantics { get; set; }
    }
}
