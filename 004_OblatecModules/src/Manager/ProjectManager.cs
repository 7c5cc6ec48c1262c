/*
 * Manages a project's access-control list and project deletion. Each change first asks a database
 * adapter whether the caller may edit the project. Two data handles come from the injected data
 * access manager: an adapter for permission checks and deletes, and an Entity Framework context
 * for querying and writing access rows. After an access row is added or changed, the affected
 * users are passed to the user manager's Refresh, whether that is one user or every member of a
 * department.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Oblatec.Core.DataAccess.Managers;
using Oblatec.Core.DataAccess;
using Oblatec.Core.Infrastructure.UserManagement;
using Oblatec.Core.DataAccess.Adapters;
using Oblatec.Core.Infrastructure;
using Microsoft.EntityFrameworkCore;

namespace Oblatec.Modules.Manager
{
    public class ProjectManager
    {
        private readonly IOblatecUserManager _users;

        private readonly IDataAccessManager _dam;

        public ProjectManager(IOblatecUserManager users, IDataAccessManager dam)
        {
            _users = users;
            _dam = dam;
        }

        /// <summary>
        /// Throws a user-facing InvalidPermission error when the adapter reports the project cannot
        /// be edited. Callers run it before making any change, so a refused request alters nothing.
        /// </summary>
        private void CheckWritePermission(string projectID, IDatabaseAdapter adapter)
        {
            if (!adapter.CanEdit(projectID, "Project"))
            {
                throw new UserMessageException(ErrorCode.InvalidPermission,
                    "Cannot update project without access type 'Write'", "");
            }
        }

        /// <summary>
        /// Deletes the project entity only after the permission check passes. The adapter is
        /// disposed when the block ends, even if the check throws.
        /// </summary>
        public void Delete(string projectId) {
            using (var adapter = _dam.CreateAdapter())
            {
                CheckWritePermission(projectId, adapter);

                adapter.DeleteEntity(projectId, "Project");
            }
        }

        /// <summary>
        /// Lists every access row for the project, each paired with its user and department records
        /// looked up by ID. A row that names only a user gets a null department, and the reverse.
        /// The projectId match is exact, so here it is not trimmed or upper-cased as the write
        /// methods do.
        /// </summary>
        public IEnumerable<object> GetAccessControlList(string projectId) {

            using (var db = _dam.CreateEFContext())
            {                

                var query = from p in db.ProjectAccessMatrix
                            where p.ProjectID.Equals(projectId)
                            select new
                            {
                                accessType = p.AccessType,
                                userID = p.UserID,
                                departmentID = p.DepartmentID,
                                user = db.Users.FirstOrDefault(u => u.ID == p.UserID),
                                department = db.Departments.FirstOrDefault(d => d.ID == p.DepartmentID)
                            };  

                // ToList runs the query while the context is still open, so the caller gets
                // materialised results rather than a query over a disposed context.
                return query.ToList();
            }
        }

        /// <summary>
        /// Grants or updates one access row. Exactly one of userID or departmentID must be given,
        /// and accessType must normalise to Read or Write. An existing row for the same project and
        /// user, or project and department, has its access type replaced rather than duplicated.
        /// </summary>
        public void AddAccess(string projectId, string accessType, string userID, string departmentID)
        {
            using (IDatabaseAdapter adapter = _dam.CreateAdapter())
            {
                using (var db = _dam.CreateEFContext())
                {
                    // Permission is checked against the projectId as passed in, before it is
                    // trimmed and upper-cased below.
                    CheckWritePermission(projectId, adapter);
                    
                    if (String.IsNullOrWhiteSpace(accessType) || (String.IsNullOrEmpty(userID) && String.IsNullOrEmpty(departmentID)))
                    {
                        throw new UserMessageException(ErrorCode.MissingParameters,
                            "userID or departmentID or accessType missing from input", "");
                    }

                    if (!String.IsNullOrEmpty(userID) && !String.IsNullOrEmpty(departmentID)) {
                        throw new UserMessageException(ErrorCode.InvalidInputFormat, 
                            "Only userID OR departmentID can be set", "");
                    }

                    // IDs are stored trimmed and upper-cased, and the lookups below compare
                    // against that form.
                    projectId = projectId.Trim().ToUpperInvariant();
                    accessType = accessType.Trim();
                    // Capitalises only the first letter. For example, " wRITE " trims to "wRITE",
                    // and its upper-cased first character "W" joined to "rite" gives "Write". The
                    // whitespace check above guarantees at least one character here.
                    accessType = accessType.ToUpperInvariant()[0] + accessType.Substring(1).ToLowerInvariant();

                    if (accessType != "Read" && accessType != "Write") {
                        throw new UserMessageException(ErrorCode.InvalidInputFormat, 
                            "accessType '" + accessType + "' invalid", 
                            "Must be 'Read' or 'Write'");
                    }

                    // Collects the users whose access changes, so the user manager can refresh
                    // them after saving.
                    List<User> updated = new List<User>();
                    ProjectAccessMatrix m = null;

                    if (!String.IsNullOrEmpty(userID))
                    {
                        userID = userID.Trim().ToUpperInvariant();
                        m = db.ProjectAccessMatrix.FirstOrDefault(p => p.ProjectID == projectId && p.UserID == userID);
                        updated.Add(_users.Find(userID));
                    }

                    if (!String.IsNullOrEmpty(departmentID))
                    {
                        departmentID = departmentID.Trim().ToUpperInvariant();
                        m = db.ProjectAccessMatrix.FirstOrDefault(p => p.DepartmentID == departmentID && p.ProjectID == projectId);
                        // For a department grant, every user who belongs to that department is
                        // affected.
                        updated.AddRange(_users.GetAll().Where(u => u.Departments.Any(d => d.DepartmentID == departmentID)));
                    }

                    // When no matching row exists yet, a new one is created holding whichever of
                    // user or department was given. The other field keeps the value that was
                    // passed.
                    if (m == null) {
                        m = new ProjectAccessMatrix() {
                            ProjectID = projectId,
                            UserID = userID,
                            DepartmentID = departmentID
                        };
                        db.ProjectAccessMatrix.Add(m);
                    }
                    m.AccessType = accessType;
                    db.SaveChanges();

                    // Refresh runs only after SaveChanges returns, so users are reloaded against
                    // the stored rows.
                    _users.Refresh(updated.Select(u => u.ID));
                }

                    
            }
        }

        /// <summary>
        /// Removes the first row for the project whose user ID or department ID equals
        /// userOrDeptId, so one ID is tried against both columns. It throws EntityNotFound when
        /// nothing matches.
        /// </summary>
        public void RemoveAccess(string userOrDeptId, string projectId) {
            using (IDatabaseAdapter adapter = _dam.CreateAdapter()) {
                using (var db = _dam.CreateEFContext())
                {
                    CheckWritePermission(projectId, adapter);
                    projectId = projectId.Trim().ToUpperInvariant();
                    userOrDeptId = userOrDeptId.Trim().ToUpperInvariant();

                    ProjectAccessMatrix m = db.ProjectAccessMatrix.FirstOrDefault(
                        p => p.ProjectID == projectId &&
                                (p.UserID == userOrDeptId || p.DepartmentID == userOrDeptId));

                    if (m == null) {
                        throw new UserMessageException(ErrorCode.EntityNotFound, "No access exists", "");
                    }

                    // The row is found through the EF context but deleted through the adapter by
                    // its ID.
                    adapter.DeleteAssociatedRecord(m.ID, "ProjectAccessMatrix");
                }
            }
        }
    }
}
