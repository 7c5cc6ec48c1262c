/*
 * Sends a text message to a user, identified by ID, asynchronously.
 */
using System.Threading.Tasks;

namespace Oblatec.Core.Infrastructure.Messaging
{
    public interface ISmsSender
    {
        Task SendSmsAsync(string userID, string message);
    }
}
