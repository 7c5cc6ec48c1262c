/*
 * Maps a project to the MD_Project table, adding only its EClass to the base entity.
 */
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("MD_Project")]
    public class Project : PrimaryEntity
    {
        public Project()
        {
            EClass = "Project";
        }
    }
}
