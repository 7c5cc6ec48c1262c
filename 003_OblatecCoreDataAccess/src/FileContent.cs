/*
 * Maps Core_FileContent rows as a BasicEntity tagged "FileContent", with a text column, a binary
 * column and a required IsBinary flag.
 */
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("Core_FileContent")]
    public class FileContent : BasicEntity
    {
        public FileContent ()
        {
            EClass = "FileContent";
        }

        public string TxtContent { get; set; }
        
        /// <summary>
        /// A byte array maps to the provider's default binary column type.
        /// </summary>
        public byte[] BinContent { get; set; }

        [Required]
        public bool IsBinary { get; set; }
    }
}
