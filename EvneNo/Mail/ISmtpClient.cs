/*
 * The SMTP settings and send operation that mail code depends on, so a sender can be swapped
 * behind this interface; disposing releases the client.
 */
using System;
using System.Net;

namespace EvneNo.Mail
{
    public interface ISmtpClient : IDisposable
    {
        string Host { get; set; }

        int Port { get; set; }

        SmtpDeliveryMethod DeliveryMethod { get; set; }

        string PickupDirectoryLocation { get; set; }

        bool UseDefaultCredentials { get; set; }

        ICredentialsByHost Credentials { get; set; }

        bool EnableSsl { get; set; }

        /// <summary>
        /// In milliseconds.
        /// </summary>
        int Timeout { get; set; }

        void Send(MailMessage message);
    }
}
