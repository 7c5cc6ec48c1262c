using Oblatec.Core.DataAccess;
using System.Collections.Generic;

namespace Oblatec.Core.Infrastructure.UserManagement
{
    /// <summary>
    /// Implementations keep a user cache, so objects returned here can go stale after database
    /// changes; call Refresh for specific users or ClearCache to drop them all. Create expects a
    /// user not yet tracked by the DbContext, while Update expects one already tracked, so passing
    /// the wrong kind breaks that precondition. BootstrapAdmin is meant only for a deployment whose
    /// user database is still empty.
    /// </summary>
    public interface IOblatecUserManager
    {
        /// <summary>
        /// Get user with identifier (Guid).
        /// </summary>
        User Get(string id);

        /// <summary>
        /// Get user with email address.
        /// </summary>
        /// <param name="email">Email address must match exactly.</param>
        User GetFromEmail(string email);

        /// <summary>
        /// Get user with ID, or email, or alias. It will try all and return the first hit.
        /// </summary>
        User Find(string idOrEmailOrAlias);

        /// <summary>
        /// Get all users.
        /// </summary>
        List<User> GetAll();

        /// <summary>
        /// Create a new user in the system.
        /// </summary>
        /// <param name="user">This instance should be initialised, but not inserted into DBcontext.</param>
        User Create(User user);

        /// <summary>
        /// Update an existing user in the system.
        /// </summary>
        /// <param name="user">This instance should be initialised and present in the DBcontext.</param>
        User Update(User user);

        /// <summary>
        /// In new deployments with empty user database, upload and assign admin role to user with email.
        /// </summary>
        User BootstrapAdmin(string email);

        /// <summary>
        /// Refresh XUser field of user and load it from DB. Previously cached objects are discarded.
        /// Users with missing entries in DB or missing AspNetUser property will be dropped from returned list.
        /// </summary>
        User Refresh(string userId);

        /// <summary>
        /// <see cref="Refresh(string)"/>
        /// </summary>
        List<User> Refresh(IEnumerable<string> userId);

        /// <summary>
        /// Clear all possibly stale cached user objects.
        /// </summary>
        void ClearCache();
    }   
}
