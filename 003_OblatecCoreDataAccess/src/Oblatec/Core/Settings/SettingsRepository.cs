using Oblatec.Core.Infrastructure;

namespace Oblatec.Core.Settings
{
    /// <summary>
    /// Gives the parts of the OblatecSettings that services read.
    /// </summary>
    public class SettingsRepository
    {
        private readonly OblatecSettings _settings;

        public SettingsRepository(OblatecSettings settings)
        {
            _settings = settings;
        }

        public OblatecSettings.InstanceSettings GetInstanceSettings()
        {
            return _settings.Instance;
        }

        /// <summary>
        /// Null when no mail server is set: mail is then disabled.
        /// </summary>
        public OblatecSettings.MailSettings GetMailSettings()
        {
            return string.IsNullOrEmpty(_settings.Mail?.Server) ? null : _settings.Mail;
        }

        public string GetSmsGatewayURL()
        {
            return _settings.SmsGatewayURL;
        }
    }
}
