/*
 * Settings section holding SMTP delivery options and sending mail with them. SendMailMessage first
 * drops recipients whose domain is not in AllowedDomains. It then resolves an ISmtpClient from the
 * Unity container, configures delivery, credentials, SSL, timeout and sender from the settings,
 * sends, and disposes the client. The return value reports whether every recipient was kept, not
 * whether sending succeeded; send failures propagate as exceptions.
 */
using EvneNo.Config;
using EvneNo.Mail;
using EvneNo.Unity;
using Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace EvneNo
{
    public class SmtpConfiguration : SettingsSection
    {
        public SmtpConfiguration(ISectionsAggregate aggregate)
            : base(aggregate, false)
        {
            From = new SettingValue<string>("\"Scan Server Console\" <noreply(at)your.company.com>");
            Host = new SettingValue<string>();
            Port = new SettingValue<int>(25);
            PickupDirectory = new SettingValue<string>(string.Empty);
            DefaultCredentials = new SettingValue<bool>(false);
            User = new SettingValue<string>(string.Empty, true);
            Password = new SettingValue<string>(string.Empty, true);
            EnableSsl = new SettingValue<bool>(false);
            Timeout = new SettingValue<int>(100);
            AllowedDomains = new ClassSettingValue<List<string>>(false);
        }

        public SettingValue<string> From { get; }

        public SettingValue<string> Host { get; }

        public SettingValue<int> Port { get; }

        public SettingValue<string> PickupDirectory { get; }

        public SettingValue<bool> DefaultCredentials { get; }

        public SettingValue<string> User { get; }

        public SettingValue<string> Password { get; }

        public SettingValue<bool> EnableSsl { get; }

        public ClassSettingValue<List<string>> AllowedDomains { get; }

        public SettingValue<int> Timeout { get; }

        /// <summary>
        /// True when a host or a pickup directory is set; SendMailMessage also runs without either,
        /// using the IIS pickup directory.
        /// </summary>
        public bool IsValid => !Host.Value.IsNullOrEmpty() || !PickupDirectory.Value.IsNullOrEmpty();

        public bool SendMailMessage(MailMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            ISmtpClient client = null;

            var allowedDomains = AllowedDomains.Value;
            var allSent = true;

            // An empty allowed-domain list disables filtering. Otherwise each recipient's host is
            // compared case-insensitively in the current culture, and rejected recipients are
            // removed from the caller's message.
            if (!allowedDomains.IsEmpty())
            {
                var logger = EventLogger.CreateGeneralLog();

                // Iterates a copy because recipients are removed from message.To inside the loop.
                foreach (var address in message.To.ToList())
                {
                    if (!allowedDomains.Contains(address.Host, StringComparer.CurrentCultureIgnoreCase))
                    {
                        message.To.Remove(address);

                        logger.LogError("The {0} address {1} domain is not allowed.", address.Address, address.Host);

                        if (allSent)
                        {
                            allSent = false;
                        }
                    }
                }
            }

            // With no recipients left, nothing is sent: the result is false if filtering removed
            // them all, and true if To was empty to begin with.
            if (message.To.Count == 0)
            {
                return allSent;
            }

            try
            {
                client = UnityContainerProvider.Instance.Resolve<ISmtpClient>();

                // Host takes precedence over PickupDirectory; with neither set, the IIS pickup
                // directory is used.
                if (!Host.Value.IsNullOrEmpty())
                {
                    client.Host = Host;
                    client.Port = Port;
                    client.DeliveryMethod = SmtpDeliveryMethod.Network;
                }
                else if (!PickupDirectory.Value.IsNullOrEmpty())
                {
                    client.PickupDirectoryLocation = PickupDirectory;
                    client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                }
                else
                {
                    client.DeliveryMethod = SmtpDeliveryMethod.PickupDirectoryFromIis;
                }

                // Default credentials win over User and Password; with neither, the resolved
                // client's credential settings are left as they are.
                if (DefaultCredentials)
                {
                    client.UseDefaultCredentials = true;
                }
                else if (!User.Value.IsNullOrEmpty())
                {
                    client.UseDefaultCredentials = false;
                    client.Credentials = new NetworkCredential(User, Password);
                }

                client.EnableSsl = EnableSsl;
                // Timeout is configured in seconds and the client takes milliseconds, so the
                // default 100 becomes 100000.
                client.Timeout = Timeout * 1000;

                // A configured From sets both sender and reply-to; otherwise only ReplyTo gets a
                // fixed address, and From stays as the caller set it.
                if (!From.Value.IsNullOrEmpty())
                {
                    message.ReplyTo = new MailAddress(From);
                    message.From = new MailAddress(From);
                }
                else
                {
                    message.ReplyTo = new MailAddress("noreply@mailer.example");
                }

                client.Send(message);
            }
            finally
            {
                // Runs even when Send throws; client is null only if resolving it failed.
                client?.Dispose();
            }

            return allSent;
        }
    }
}
