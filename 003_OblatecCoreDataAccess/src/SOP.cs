/*
 * Maps SOP to WFM_SOP, stamping EClass and storing ProtocolText as an optional string with no
 * length or column-type limit.
 */
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("WFM_SOP")]
    public class SOP : PrimaryEntity
    {
        public SOP()
        {
            EClass = "SOP";
        }

        public string ProtocolText { get; set; }
    }
}
