namespace EvneNo.Mail
{
    /// <summary>
    /// ISmtpClient over System.Net.Mail; register it for ISmtpClient in the container.
    /// </summary>
    public class SmtpClient : System.Net.Mail.SmtpClient, ISmtpClient
    {
        SmtpDeliveryMethod ISmtpClient.DeliveryMethod
        {
            get { return (SmtpDeliveryMethod)DeliveryMethod; }
            set { DeliveryMethod = (System.Net.Mail.SmtpDeliveryMethod)value; }
        }

        public void Send(MailMessage message)
        {
            base.Send(message);
        }
    }
}
