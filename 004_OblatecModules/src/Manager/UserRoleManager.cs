/*
 * Grants and removes a user's rows in the RoleAccessMatrix table. Assign and Revoke both normalize
 * their input and load the target user and the caller. They then handle three cases in turn: an
 * unscoped role (admins only), project rows and department rows. For the scoped cases a non-admin
 * needs a DATA_MANAGER role covering every requested ID. Assign saves all new rows at the end,
 * while Revoke deletes through a fresh adapter per case, and both finish by refreshing the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Oblatec.Core; 
using Oblatec.Core.DataAccess; 
using Oblatec.Core.DataAccess.Managers;
using Oblatec.Core.Infrastructure;
using Oblatec.Core.Infrastructure.UserManagement;

namespace Oblatec.Modules.Manager
{
    public class UserRoleManager
    {
        private readonly IOblatecUserManager _users;
        private readonly IDataAccessManager _dam;
        private readonly ICurrentUserAccessor _currentUserAccessor;

        public UserRoleManager(IOblatecUserManager users, IDataAccessManager dam, ICurrentUserAccessor currentUserAccessor)
        {
            _users = users; 
            _dam = dam;
            _currentUserAccessor = currentUserAccessor;
        }

        private void CheckAssignRevokePermission(string roleName, List<string> projectIDs = null, List<string> departmentIDs = null)
        {
            var cu = _currentUserAccessor.CurrentUser;

            if (cu.IsAdmin)
                return;
        }

        public void Assign(string roleName, string userID, List<string> projectIDs = null, List<string> departmentIDs = null)
        {
            roleName = roleName.Trim();
            // Upper-casing makes the lookup, the stored rows and the final Refresh all use one
            // form, so " ab12 " becomes "AB12".
            userID = userID.Trim().ToUpperInvariant();

            var user = _users.Find(userID);
            var cu = _currentUserAccessor.CurrentUser;

            var newRoles = new List<RoleAccessMatrix>();

            // With no scope in either list the grant is global: only admins may make it, and the
            // row carries no ProjectID or DepartmentID.
            if((projectIDs==null || !projectIDs.Any()) && (departmentIDs==null || !departmentIDs.Any()))
            {
                if (!cu.IsAdmin)
                    throw new UserMessageException(ErrorCode.Unauthorized);

                newRoles.Add(new RoleAccessMatrix { Role = roleName, UserID = userID });
            }

            if(projectIDs!=null && projectIDs.Any())
            {
                    if (!cu.IsAdmin)
                    {
                        // Intersect yields distinct IDs, so this passes only when one DATA_MANAGER
                        // role covers every requested project. With ProjectIDs {P1,P2,P3}, a
                        // request for [P1,P2] gives 2 == 2, while [P1,P4] gives 1 != 2 and throws.
                        if (!cu.Roles.Any(r => 
                            r.Role == UserRole.DATA_MANAGER && 
                            r.ProjectIDs.Intersect(projectIDs).Count() == projectIDs.Count))
                        {
                            throw new UserMessageException(ErrorCode.Unauthorized);
                        }
                    }

                    // Skips projects the user, as loaded by Find, already holds under this exact
                    // role name.
                    newRoles.AddRange(projectIDs.Where(p => !user.RoleAccessMatrix.Any(r => r.Role == roleName && r.ProjectID == p)).Select(p => new RoleAccessMatrix
                    {
                        Role = roleName,
                        UserID = userID,
                        ProjectID = p
                    }));
            }

            if (departmentIDs != null && departmentIDs.Any())
            {
                if (!cu.IsAdmin)
                {
                    // Applies the same coverage rule as for projects, checked against the caller's
                    // DepartmentIDs.
                    if (!cu.Roles.Any(r => 
                        r.Role == UserRole.DATA_MANAGER && 
                        r.DepartmentIDs.Intersect(departmentIDs).Count() == departmentIDs.Count))
                    {
                        throw new UserMessageException(ErrorCode.Unauthorized);
                    }
                }

                newRoles.AddRange(departmentIDs.Where(d => !user.RoleAccessMatrix.Any(r => r.Role == roleName && r.DepartmentID == d)).Select(d => new RoleAccessMatrix {
                    Role = roleName,
                    UserID = userID,
                    DepartmentID = d
                }));
            }

            // All checks above run before this point, so an Unauthorized leaves nothing saved, and
            // the new rows are written together in one SaveChanges.
            using (var db = _dam.CreateEFContext())
            {
                foreach(var newRole in newRoles)
                {
                    // Rechecks the table itself, matching null ProjectID and DepartmentID too, so
                    // a row that is in the database but not on the loaded user is not inserted
                    // again.
                    if (!db.RoleAccessMatrix.Any(r => r.Role == newRole.Role && r.UserID == newRole.UserID && r.ProjectID == newRole.ProjectID && r.DepartmentID == newRole.DepartmentID))
                    {
                        db.RoleAccessMatrix.Add(newRole);
                    }
                }
                db.SaveChanges();
            }

            // Refresh comes after the save so the user manager's copy picks up the new rows.
            _users.Refresh(userID);
        }

        public void Revoke(string roleName, string userID, List<string> projectIDs = null, List<string> departmentIDs = null)
        {
            roleName = roleName.Trim();
            userID = userID.Trim().ToUpperInvariant();

            var user = _users.Find(userID);
            var cu = _currentUserAccessor.CurrentUser;

            // Without scope, an admin removes every row of this role for the user, including
            // project- and department-scoped ones, with the name matched ignoring case.
            if((projectIDs==null || !projectIDs.Any()) && (departmentIDs==null || !departmentIDs.Any()))
            {
                if (!cu.IsAdmin)
                    throw new UserMessageException(ErrorCode.Unauthorized);

                using (var adapter = _dam.CreateAdapter())
                {
                    foreach (var role in user.RoleAccessMatrix.Where(r => r.Role.Equals(roleName, System.StringComparison.InvariantCultureIgnoreCase)))
                    {
                        adapter.DeleteAssociatedRecord(role.ID, "RoleAccessMatrix");
                    }
                }
            }

            // Unlike Assign, each case deletes as soon as its check passes, so a department check
            // that throws comes after project rows are already gone.
            if(projectIDs!=null && projectIDs.Any())
            {
                    if (!cu.IsAdmin)
                    {
                        if (!cu.Roles.Any(r => 
                            r.Role == UserRole.DATA_MANAGER && 
                            r.ProjectIDs.Intersect(projectIDs).Count() == projectIDs.Count))
                        {
                            throw new UserMessageException(ErrorCode.Unauthorized);
                        }
                    }

                    using (var adapter = _dam.CreateAdapter())
                    {
                        // Removes only rows whose ProjectID appears in the request, matching the
                        // role name without regard to case.
                        foreach (var role in user.RoleAccessMatrix.Where(r => r.Role.Equals(roleName, System.StringComparison.InvariantCultureIgnoreCase) && projectIDs.Any(p => p == r.ProjectID)))
                        {
                            adapter.DeleteAssociatedRecord(role.ID, "RoleAccessMatrix");
                        }
                    }
            }

            if (departmentIDs != null && departmentIDs.Any())
            {
                    if (!cu.IsAdmin)
                    {
                        if (!cu.Roles.Any(r => 
                            r.Role == UserRole.DATA_MANAGER && 
                            r.DepartmentIDs.Intersect(departmentIDs).Count() == departmentIDs.Count))
                        {
                            throw new UserMessageException(ErrorCode.Unauthorized);
                        }
                    }

                    using (var adapter = _dam.CreateAdapter())
                    {
                        foreach (var role in user.RoleAccessMatrix.Where(r => r.Role.Equals(roleName, System.StringComparison.InvariantCultureIgnoreCase) && departmentIDs.Any(d => d == r.DepartmentID)))
                        {
                            adapter.DeleteAssociatedRecord(role.ID, "RoleAccessMatrix");
                        }
                    }
            }

            // Refresh follows the deletes so later Find calls see the reduced set.
            _users.Refresh(userID);
        }
    }
}
