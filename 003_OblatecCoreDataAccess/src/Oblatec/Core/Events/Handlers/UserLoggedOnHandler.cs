/*
 * Records when a user's latest session started, using a memory cache to limit database writes. On
 * a cache miss the handler loads the user's UserLogons row, creates it if none exists, sets the
 * time and saves. Any event for that user inside the cache window skips the database.
 */
using Oblatec.Core.DataAccess;
using Oblatec.Core.DataAccess.Managers;
using Oblatec.Core.Infrastructure;
using Microsoft.Extensions.Caching.Memory;
using Rebus.Handlers;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Oblatec.Core.Events.Handlers
{
    public class UserLoggedOnHandler : IHandleMessages<UserLoggedOnEvent>
    {
        readonly IDataAccessManager _dam;
        readonly IMemoryCache _cache;

        // We don't want to update stats too often so we use a memory cache of logged on users, expiring after 15 mintues
        private const string CACHE_KEY = "UserLoggedOnHandler_";

        public UserLoggedOnHandler(IDataAccessManager dam, IMemoryCache cache)
        {
            _dam = dam;
            _cache = cache;
        }

        public Task Handle(UserLoggedOnEvent ev)
        {
            // One cache entry per user ID, so throttling is applied to each user separately.
            var key = CACHE_KEY + ev.ID;
            bool found;

            // Only whether the key exists matters; the cached value itself is never read.
            if (!_cache.TryGetValue(key, out found))
            {
                using (OblatecDBContext db = _dam.CreateEFContext())
                {
                    UserLogon userLogon = db.UserLogons.FirstOrDefault(x => x.UserID == ev.ID);
                    // Creates the row on the user's first recorded logon; later logons update this
                    // same row.
                    if (userLogon == null)
                    {
                        userLogon = new UserLogon { UserID = ev.ID };
                        db.UserLogons.Add(userLogon);
                    }

                    userLogon.LastSessionStartedUtc = Now.Utc;
                    db.SaveChanges();
                }
            }

            // This runs on every event, hits included, so each logon resets the 15-minute expiry;
            // a user who logs on every 10 minutes keeps hitting the cache and is never written
            // again.
            _cache.Set(key, true, TimeSpan.FromMinutes(15));
            return Task.CompletedTask;
        }
    }
}
