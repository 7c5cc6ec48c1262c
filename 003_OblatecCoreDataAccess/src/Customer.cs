/*
 * Maps Core_Customer rows as a PrimaryEntity tagged "Customer", with no columns beyond those it
 * inherits.
 */
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("Core_Customer")]
    public class Customer : PrimaryEntity
    {
        public Customer ()
        {
            EClass = "Customer";
        }
    }
}
