/*
 * Gives the framework mail message a type in this namespace.
 */
namespace EvneNo.Mail
{
    public class MailMessage : System.Net.Mail.MailMessage
    {
    }
}
