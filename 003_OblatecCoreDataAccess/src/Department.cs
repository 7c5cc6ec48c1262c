/*
 * Maps MD_Department rows as a PrimaryEntity tagged "Department". All of its columns come from the
 * base class.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Oblatec.Core.DataAccess.Entities;

namespace Oblatec.Core.DataAccess
{
    [Table("MD_Department")]
    public class Department : PrimaryEntity
    {
        public Department ()
        {
            EClass = "Department";
        }
    }
}
