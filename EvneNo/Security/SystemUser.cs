using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Security;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using EvneNo.Config;
using EvneNo.Ldap;

namespace EvneNo.Security
{
    /// <summary>SystemUser</summary>
    [DataContract(Namespace = "http://www.scanserver.example")]
    [GenerateTypeScript("SecurityClassesAuto", "~\\Core")]
    public class SystemUser
    {
        /// <summary>
        /// Text appended to a name to mark a disabled account, for example "jsmith (disabled)".
        /// </summary>
        public const string DisabledSuffix = " (disabled)";

        /// <summary>Gets or sets the identifier.</summary>
        /// <value>The identifier.</value>
        [DataMember][GenerateTypeScript]
        public Guid Id { get; set; }

        /// <summary>Gets or sets the name.</summary>
        /// <value>The name.</value>
        [DataMember][GenerateTypeScript]
        public string Name { get; set; }

        /// <summary>Gets or sets the path.</summary>
        /// <value>The path.</value>
        [DataMember][GenerateTypeScript]
        public string Path { get; set; }

        /// <summary>Gets or sets the group.</summary>
        /// <value>The group.</value>
        [DataMember][GenerateTypeScript]
        public string Group { get; set; }

        [DataMember]
        public DateTime? LastLogOnTime { get; set; }

        [DataMember]
        public bool IsLoggedOn { get; set; }

        public static Forest GetForestForPath(string path)
        {
            if (path.IsNullOrEmpty())
                return null;
            // The server is taken from the path, and the first configured forest whose servers
            // match it is returned, or null.
            var serverName = LdapHelper.GetServerPart(path);
            return ConfigHelper.GetActiveDirectoryConfiguration().Forests.FirstOrDefault(f => f.AreServersEqual(serverName));
        }

        public static Guid? CurrentUserId
        {
            get
            {
                // Under ASP.NET hosting, only an authenticated request user counts. Outside
                // hosting, the thread principal is used.
                var identityName = HostingEnvironment.IsHosted
                    ? HttpContext.Current?.User?.Identity?.IsAuthenticated == true
                        ? HttpContext.Current.User.Identity.Name
                        : null
                    : Thread.CurrentPrincipal?.Identity?.Name;
                Guid guid;
                // The identity name must be a GUID; any other name gives null rather than an
                // exception.
                return identityName.IsNullOrEmpty() || !Guid.TryParse(identityName, out guid) ? (Guid?) null : guid;
            }
        }
        public static Guid? GetUserId(Guid? id = null)
        {
            // An explicit id takes precedence over the current user.
            return id ?? CurrentUserId;
        }

        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations",
            Justification = "In this place we want the SecurityException.")]
        public static Guid EnsuredCurrentUserId => CurrentUserId ?? throw new SecurityException();

        /// <summary>Initializes a new instance of the <see cref="SystemUser" /> class.</summary>
        public SystemUser()
        {
        }

        /// <summary>Initializes a new instance of the <see cref="SystemUser" /> class.</summary>
        /// <param name="id">The identifier.</param>
        /// <param name="name">The name.</param>
        /// <param name="isLocked">if set to <c>true</c> [is locked].</param>
        /// <param name="group">The group.</param>
        public SystemUser(Guid id, string name, bool isLocked, string group = null)
        {
            Id = id;
            Name = name;
            IsLocked = isLocked;
            Group = group;
        }

        /// <summary>Gets or sets a value indicating whether this instance is locked.</summary>
        /// <value><c>true</c> if this instance is locked; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool IsLocked { get; set; }

        /// <summary>Gets or sets the display name.</summary>
        /// <value>The display name.</value>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>Gets or sets the email.</summary>
        /// <value>The email.</value>
        [DataMember]
        public string Email { get; set; }

        Boolean? isAdmin;

        [DataMember]
        public bool IsAdmin
        {
            get
            {
                // The value is cached after the first read, so a later change of Name does not
                // update it. Setting the property overrides the computed value.
                if (isAdmin != null)
                    return isAdmin.Value;
                isAdmin = ConfigHelper.GetAuthProvider().IsAdminUserName(Name);
                return isAdmin.Value;
            }
            set { isAdmin = value; }
        }

        public bool ConsoleUser { get; set; }

        [DataMember]
        public bool IsHidden { get; set; }

        public Guid? ManagerId { get; set; }

        private Forest forest;
        public Forest GetForest()
        {
            // An inactive cached forest returns null and is not looked up again.
            if (forest != null)
                return forest.Active ? forest : null;
            forest = GetForestForPath(Path);
            if (forest == null || !forest.Active)
                return null;
            return forest;
        }
    }
}
