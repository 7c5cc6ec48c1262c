/*
 * Keeps every user in one in-memory cache entry, each with its role, department and project access
 * rows attached, loaded from the database on first use. Lookups search that list. Create, Update
 * and Refresh write through Entity Framework, then patch the cached list so readers see the change
 * without a full reload. RefreshProperties is the shared step that attaches access rows and saves
 * a changed roles string. ClearCache makes the next read reload everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Oblatec.Core.DataAccess.Managers;

namespace Oblatec.Core.Infrastructure.UserManagement
{
    public class OblatecUserManager : IOblatecUserManager
    {
        /// <summary>
        /// One key, so the whole user list is cached and evicted as a single entry.
        /// </summary>
        private static string CACHE_KEY = "CACHE_KEY";

        private readonly IMemoryCache _cache;
        private readonly IDataAccessManager _dam;
        private readonly ICurrentUserAccessor _currentUserAccessor;

        public OblatecUserManager(IMemoryCache memoryCache, IDataAccessManager dam, ICurrentUserAccessor currentUserAccessor)
        {
            _cache = memoryCache;
            _dam = dam;
            _currentUserAccessor = currentUserAccessor;
        }

        /// <summary>
        /// On a miss, RefreshProperties runs for each user and may save role changes, so a first
        /// read can write to the database. The list returned is the cached instance, so adding or
        /// removing items changes the cache directly.
        /// </summary>
        List<DataAccess.User> GetCachedList()
        {
            List<DataAccess.User> users;

            if (!_cache.TryGetValue(CACHE_KEY, out users))
            {
                using (var db = _dam.CreateEFContext())
                {
                    users = db.Users.ToList();
                    foreach (var user in users)
                    {
                        RefreshProperties(user, db);
                    }
                }
                SetCachedList(users);
            }
            return users;
        }

        void SetCachedList(List<DataAccess.User> users)
        {
            _cache.Set(CACHE_KEY, users);
        }

        public void ClearCache()
        {
            _cache.Remove(CACHE_KEY);
        }

        /// <summary>
        /// Case-insensitive match on ID, email, alias or phone, returning the first hit in list
        /// order. Blank input returns null instead of matching users with empty fields, and alias
        /// and phone are compared from the query side, so null values there just fail to match.
        /// </summary>
        public DataAccess.User Find(string userIDOrEmailOrPhoneOrAlias)
        {
            if (string.IsNullOrWhiteSpace(userIDOrEmailOrPhoneOrAlias))
                return null;

            var query = userIDOrEmailOrPhoneOrAlias;
            return GetCachedList().FirstOrDefault(u => u.ID.Equals(query, System.StringComparison.InvariantCultureIgnoreCase) ||
                                                       u.Email.Equals(query, System.StringComparison.InvariantCultureIgnoreCase) ||
                                                       query.Equals(u.Alias, System.StringComparison.InvariantCultureIgnoreCase) ||
                                                       query.Equals(u.Phone, System.StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Exact match after upper-casing, which relies on IDs being stored upper-case as Create
        /// does; Single throws when zero or several users match.
        /// </summary>
        public DataAccess.User Get(string id)
        {
            id = id.ToUpperInvariant();
            return GetCachedList().Single(u => u.ID == id);
        }

        /// <summary>
        /// Exact match after lower-casing, which relies on emails being stored lower-case; Single
        /// throws when zero or several users match.
        /// </summary>
        public DataAccess.User GetFromEmail(string email)
        {
            email = email.ToLowerInvariant();
            return GetCachedList().Single(u => u.Email == email);
        }

        public List<DataAccess.User> GetAll()
        {
            return GetCachedList();
        }

        /// <summary>
        /// Because Find checks all four fields, the new ID, email or alias must not equal any
        /// existing ID, email, alias or phone. A user with a CustomerID is forced to customer type,
        /// with no department and no admin rights. Keys are normalized before saving, and the saved
        /// user gets its access rows before being appended to the cache.
        /// </summary>
        public DataAccess.User Create(DataAccess.User user)
        {
            if (Find(user.ID) != null || Find(user.Email) != null || Find(user.Alias) != null)
                throw new UserMessageException(ErrorCode.E00007, "ID, email or alias already in use.");

            using ( var db = _dam.CreateEFContext())
            {
                if (!string.IsNullOrEmpty(user.CustomerID))
                {
                    user.Type = DataAccess.User.TYPE_CUSTOMER;
                    user.DepartmentID = null;
                    user.IsAdmin = false;
                }

                user.ID = user.ID.ToUpperInvariant();
                user.Alias = user.Alias?.ToLowerInvariant();
                user.DepartmentID = user.DepartmentID?.ToUpperInvariant();
                user.Email = user.Email.ToLowerInvariant();
                user.Status = "Completed";

                db.Users.Add(user);
                // The department is added to the same context, so the next SaveChanges stores it
                // together with the user.
                CreateDepartmentIfNotExists(db, user.DepartmentID);
                db.SaveChanges();
                RefreshProperties(user, db);

                var users = GetCachedList();
                users.Add(user);
                SetCachedList(users);
            }

            return Find(user.ID);
        }

        /// <summary>
        /// Name and phone are always overwritten, even with null; email and alias change only when
        /// supplied. Admin, active and department fields change only when the current user is an
        /// admin or the target ID starts with "E2E-Test".
        /// </summary>
        public DataAccess.User Update(DataAccess.User updatedUser)
        {
            var user = Find(updatedUser.ID);

            if (!string.IsNullOrEmpty(updatedUser.Email) && Find(updatedUser.Email) != null && user.ID != Find(updatedUser.Email).ID)
                throw new UserMessageException(ErrorCode.E00008, "The email is already used by an existing user.");

            if (!string.IsNullOrEmpty(updatedUser.Alias) && Find(updatedUser.Alias) != null && user.ID != Find(updatedUser.Alias).ID)
                throw new UserMessageException(ErrorCode.E00014, "The alias is already used by an existing user.");

            var currentUser = _currentUserAccessor.CurrentUser;

            using (var db = _dam.CreateEFContext())
            {
                var dbuser = db.Users.First(x => x.ID == updatedUser.ID.ToUpperInvariant());

                dbuser.Name = updatedUser.Name;
                dbuser.Phone = updatedUser.Phone;

                if (!string.IsNullOrEmpty(updatedUser.Email))
                {
                    dbuser.Email = updatedUser.Email.ToLowerInvariant();
                }

                if (!string.IsNullOrEmpty(updatedUser.Alias))
                {
                    dbuser.Alias = updatedUser.Alias.ToLowerInvariant();
                }

                if (!string.IsNullOrEmpty(dbuser.CustomerID) && !string.IsNullOrEmpty(updatedUser.CustomerID))
                    dbuser.CustomerID = updatedUser.CustomerID;

                if (currentUser.IsAdmin || dbuser.ID.StartsWith("E2E-Test", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    var newAdmin = updatedUser.IsAdmin;
                    var newActive = updatedUser.IsActive;

                    // Prevent one's = bootstrap user from removing his own admin or active status or being turned off by other admins.
                    if (dbuser.ID == currentUser.ID || dbuser.ID == DataAccess.User.BOOTSTRAP_USER_ID)
                        newActive = newAdmin = true;

                    dbuser.IsAdmin = newAdmin;
                    dbuser.IsActive = newActive;

                    // The department comparison is upper-cased, so a change in letter case alone
                    // is not a move.
                    if (!string.IsNullOrEmpty(updatedUser.DepartmentID) && dbuser.DepartmentID != updatedUser.DepartmentID.ToUpperInvariant())
                    {
                        // Remove all access controls for user's current department, because he's moving to new one.
                        var currentACLs = db.DeptAccessMatrix.Where(x => x.UserID == dbuser.ID && x.DepartmentID == dbuser.DepartmentID);
                        db.RemoveRange(currentACLs);
                        db.SaveChanges();

                        dbuser.DepartmentID = updatedUser.DepartmentID.ToUpperInvariant();
                        CreateDepartmentIfNotExists(db, dbuser.DepartmentID);
                    }
                }

                db.Users.Update(dbuser);
                db.SaveChanges();

                var users = GetCachedList();
                // The cached object is patched field by field, not replaced; its access rows stay
                // as they were until the Refresh call below.
                var usercached = users.FirstOrDefault(x => x.ID == dbuser.ID);

                usercached.ID = dbuser.ID;
                usercached.Alias = dbuser.Alias;
                usercached.Email = dbuser.Email;
                usercached.Name = dbuser.Name;
                usercached.Phone = dbuser.Phone;
                usercached.DepartmentID = dbuser.DepartmentID;
                usercached.IsAdmin = dbuser.IsAdmin;
                usercached.IsActive = dbuser.IsActive;
                usercached.Type = dbuser.Type;
                usercached.CustomerID = dbuser.CustomerID;

                SetCachedList(users);
            }

            // The cached user takes the access rows again, as a move of department deletes some.
            return Refresh(updatedUser.ID);
        }

        /// <summary>
        /// This only stages the department in the context; the caller's SaveChanges stores it. A
        /// new department uses its ID as its name.
        /// </summary>
        private void CreateDepartmentIfNotExists(DataAccess.OblatecDBContext db, string departmentID)
        {
            if (string.IsNullOrEmpty(departmentID))
                return;

            var dept = db.Departments.FirstOrDefault(x => x.ID == departmentID);
            if (dept == null)
                db.Departments.Add(new DataAccess.Department { ID = departmentID, Name = departmentID, Status = "Completed" });
        }

        /// <summary>
        /// Allowed only while no user exists; it creates the fixed bootstrap user as an active
        /// admin, using a default email when none is given.
        /// </summary>
        public DataAccess.User BootstrapAdmin(string email)
        {
            if (GetCachedList().Any())
                throw new UserMessageException("Bootstrapping has been done.");

            var userID = DataAccess.User.BOOTSTRAP_USER_ID;

            if (string.IsNullOrEmpty(email))
                email = "support@vendor.example";

            return Create(new DataAccess.User
            {
                ID = userID,
                Type = "User",
                Email = email,
                Name = userID,
                IsActive = true,
                IsAdmin = true
            });
        }

        public DataAccess.User Refresh(string userId)
        {
            return Refresh(new List<string> { userId })[0];
        }

        /// <summary>
        /// Reloads each listed user from the database with fresh access rows and swaps it into the
        /// cached list for the old object, which moves it to the end. The cache is matched ignoring
        /// case, and the ID is upper-cased for the query. The results follow the input order.
        /// </summary>
        public List<DataAccess.User> Refresh(IEnumerable<string> userIds)
        {
            var users = GetCachedList();
            var result = new List<DataAccess.User>();
            using (var db = _dam.CreateEFContext())
            {
                foreach (var userId in userIds)
                {
                    var cachedUser = users.FirstOrDefault(x => x.ID.Equals(userId, System.StringComparison.InvariantCultureIgnoreCase));
                    var user = db.Users.FirstOrDefault(x => x.ID == userId.ToUpperInvariant());
                    RefreshProperties(user, db);
                    users.Remove(cachedUser);
                    result.Add(user);
                    users.Add(user);
                }
            }
            SetCachedList(users);
            return result;
        }

        void RefreshProperties(DataAccess.User user, DataAccess.OblatecDBContext db)
        {
            // Project access includes rows granted to the user directly, rows for the user's own
            // department and rows for each department in the user's department access rows.
            user.RoleAccessMatrix = db.RoleAccessMatrix.Where(r => r.UserID == user.ID).ToList();
            user.DeptAccessMatrix = db.DeptAccessMatrix.Where(r => r.UserID == user.ID).ToList();
            var accessDepartmentIDs = user.DeptAccessMatrix.Select(d => d.DepartmentID).ToList();
            user.ProjectAccessMatrix = db.ProjectAccessMatrix.Where(r => r.UserID == user.ID || r.DepartmentID == user.DepartmentID ||
                                                                         accessDepartmentIDs.Contains(r.DepartmentID)).ToList();
            user.RefreshProperties();
            var rolesString = string.Join(";#;", user.RolesMatrix.Select(r => r.Role));
            // Roles holds the role names joined by ";#;", so roles A and B give "A;#;B"; the user
            // row is saved only when that string differs from the stored one.
            if ((user.RolesMatrix.Any() && string.IsNullOrEmpty(user.Roles)) || !rolesString.Equals(user.Roles))
            {
                user.Roles = rolesString;
                db.Users.Update(user);
                db.SaveChanges();
            }
        }
    }
}
