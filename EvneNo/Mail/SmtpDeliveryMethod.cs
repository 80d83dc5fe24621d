namespace EvneNo.Mail
{
    /// <summary>
    /// Values match System.Net.Mail.SmtpDeliveryMethod.
    /// </summary>
    public enum SmtpDeliveryMethod
    {
        Network = 0,
        SpecifiedPickupDirectory = 1,
        PickupDirectoryFromIis = 2
    }
}
