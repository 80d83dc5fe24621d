/*
 * Gives the framework mail address a type in this namespace.
 */
namespace EvneNo.Mail
{
    public class MailAddress : System.Net.Mail.MailAddress
    {
        public MailAddress(string address) : base(address)
        {
        }
    }
}
