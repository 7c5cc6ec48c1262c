/*
 * Maps RequestInbox to WFM_RequestInbox. It declares no columns of its own and only stamps EClass
 * in its constructor.
 */
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("WFM_RequestInbox")]
    public class RequestInbox : PrimaryEntity
    {
        public RequestInbox()
        {
            EClass = "RequestInbox";
        }
    }
}
