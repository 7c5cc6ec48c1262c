/*
 * Sends email over SMTP and text messages through an HTTP form-post gateway, first resolving the
 * recipient through the user manager. The instance methods only resolve an address and read
 * settings, then delegate. The static overload builds the mail and wraps the text in an HTML
 * template, which is read from an embedded resource and then kept in a static field for later
 * calls. A null mail settings object turns email into a silent no-op.
 */
using MailKit.Net.Smtp;

using MimeKit;
using Oblatec.Core.Infrastructure.UserManagement;
using Oblatec.Core.Settings;
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace Oblatec.Core.Infrastructure.Messaging
{
    public class MessageSender : IEmailSender, ISmsSender
    {
        private readonly IOblatecUserManager _users;
        private readonly SettingsRepository _settings;

        private static string EMAIL_TEMPLATE = "";

        public MessageSender(IOblatecUserManager users, SettingsRepository settings)
        {
            _users = users;
            _settings = settings;
        }

        /// <summary>
        /// If no user matches, an argument containing '@' is used as the raw address and also as
        /// the display name; anything else throws a user-facing exception.
        /// </summary>
        public async Task SendEmailAsync(string userIDOrEmail, string subject, string messageText)
        {
            string toEmail;
            string toName;

            var user = _users.Find(userIDOrEmail);
            if (user != null)
            {
                toEmail = user.Email;
                toName = user.Name;
            }
            else if (userIDOrEmail.Contains("@"))
            {
                toEmail = userIDOrEmail;
                toName = userIDOrEmail;
            }
            else
            {
                throw new UserMessageException("Unknown user: " + userIDOrEmail);
            }

            await SendEmailAsync(toName, toEmail, subject, messageText, _settings.GetMailSettings());
        }

        public async Task SendSmsAsync(string userIDOrEmailOrPhone, string message)
        {
            var user = _users.Find(userIDOrEmailOrPhone);
            var phone = user != null ? user.Phone : userIDOrEmailOrPhone;
            // Numbers must be in international form starting with '+'. A user without a phone, or
            // a raw local number, is rejected before any request is made.
            if (string.IsNullOrWhiteSpace(phone) || phone[0] != '+')
            {
                throw new UserMessageException("Missing or invalid phone number for user: " + (user?.ID ?? userIDOrEmailOrPhone));
            }

            string accountSid = "TWILIO-ACCOUNT-SID";
            string authToken = "TWILIO-AUTH-TOKEN";

            string uri = _settings.GetSmsGatewayURL();

            var request = WebRequest.Create(uri);
            request.Method = WebRequestMethods.Http.Post;
            request.Credentials = new NetworkCredential(accountSid, authToken);
            request.ContentType = "application/x-www-form-urlencoded";

            // The form body is built by hand, so phone and message are URL-encoded; a leading '+'
            // becomes %2B instead of being read as a space.
            var data = $"From=%2B15555550100&To={WebUtility.UrlEncode(phone)}&Body={WebUtility.UrlEncode(message)}";
            var byteArray = Encoding.UTF8.GetBytes(data);


            using (System.IO.Stream dataStream = await request.GetRequestStreamAsync())
                dataStream.Write(byteArray, 0, byteArray.Length);

            (await request.GetResponseAsync()).Dispose();
        }

        
        public static async Task SendEmailAsync(string toName, string toEmail, string subject, string content, OblatecSettings.MailSettings settings)
        {
            if (settings == null)
                return;   // Mail disabled

            MimeMessage message = new MimeMessage();

            message.From.Add(new MailboxAddress("Oblatec", settings.Username));
            message.To.Add(new MailboxAddress(toName, toEmail));
            message.Subject = subject;

            // The template is loaded on the first send; later sends reuse the static copy.
            if (string.IsNullOrEmpty(EMAIL_TEMPLATE))
            {
                var assembly = Assembly.GetAssembly(typeof(MessageSender));
                var input = assembly.GetManifestResourceStream("Oblatec.Core.Infrastructure.Messaging.emailTemplate.html");
                using (var reader = new StreamReader(input))
                    EMAIL_TEMPLATE = await reader.ReadToEndAsync();
            }

            var finalMessage = EMAIL_TEMPLATE.Replace("{subject}", subject).Replace("{fullname}", toName).Replace("{text}", content);
            message.Body = new MimeKit.TextPart(MimeKit.Text.TextFormat.Html) { Text = finalMessage };

            using (SmtpClient client = new SmtpClient())
            {
                client.LocalDomain = settings.Server;
                // Port has no default, so Value throws unless the mail settings supply a port.
                await client.ConnectAsync(settings.Server, settings.Port.Value, settings.SecureSocketOption).ConfigureAwait(false);
                // Dropping XOAUTH2 stops MailKit from choosing OAuth2, so the plain username and
                // password are used.
                client.AuthenticationMechanisms.Remove("XOAUTH2");
                await client.AuthenticateAsync(settings.Username, settings.Password).ConfigureAwait(false);
                await client.SendAsync(message).ConfigureAwait(false);
                await client.DisconnectAsync(true).ConfigureAwait(false);
            }
        }

    }
}
