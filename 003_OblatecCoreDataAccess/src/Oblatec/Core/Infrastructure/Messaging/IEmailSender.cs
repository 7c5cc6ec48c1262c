/*
 * Sends an email with a subject and message to a user, identified by ID, asynchronously.
 */
using System.Threading.Tasks;

namespace Oblatec.Core.Infrastructure.Messaging
{
    public interface IEmailSender
    {
        Task SendEmailAsync(string userID, string subject, string message);
    }
}
