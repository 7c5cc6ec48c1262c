using System.Collections.Generic;
using System.Linq;
using Oblatec.Core.DataAccess;

namespace Oblatec.Core.Infrastructure
{
    /// <summary>
    /// The user of the current request, as held by ICurrentUserAccessor.
    /// </summary>
    public class CurrentUser
    {
        public string ID { get; set; }

        public string DepartmentID { get; set; }

        public bool IsAdmin { get; set; }

        public List<User.RoleScope> Roles { get; set; } = new List<User.RoleScope>();

        public bool IsDataManager => Roles.Any(r => r.Role == UserRole.DATA_MANAGER);
    }
}
