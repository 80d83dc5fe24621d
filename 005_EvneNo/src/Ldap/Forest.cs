namespace EvneNo.Ldap
{
    /// <summary>
    /// A configured directory forest (IActiveDirectoryConfiguration.Forests); its members come with the LDAP part.
    /// </summary>
    public class Forest : NotifyPropertyChanged
    {
    }
}
