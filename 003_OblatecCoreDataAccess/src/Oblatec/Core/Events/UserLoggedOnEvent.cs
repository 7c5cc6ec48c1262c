/*
 * Message that carries the ID of a user who has logged on.
 */
using Rebus.Handlers;
using Oblatec.Core.DataAccess.Managers;
using Oblatec.Core.Infrastructure;
using Microsoft.Extensions.Caching.Memory;
using Oblatec.Core.DataAccess;

namespace Oblatec.Core.Events
{
    public class UserLoggedOnEvent
    {
        public string ID { get; set; }
    }
}
