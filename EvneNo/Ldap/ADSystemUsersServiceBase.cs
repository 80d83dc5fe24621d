/*
 * Finds directory users across every configured forest and checks their passwords by binding to
 * the directory. The outer class keeps one ForestHandler per forest, built from LdapHelper's
 * current forest information when it is constructed and rebuilt when LdapHelper raises its
 * disposal event. Public lookups build an LDAP filter for each forest and pass it to that forest's
 * handler. The handler runs a subtree search limited to person/user objects and, when the forest
 * defines split user paths, keeps only results under an allowed container or inside an allowed
 * group, with nested groups expanded. Credential checks find the user again by GUID in the user's
 * own forest, form a bind name and bind on an LDAP connection. Dispose unsubscribes from the event
 * and disposes every handler.
 */
namespace EvneNo.Ldap
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Configuration.Provider;
    using System.Diagnostics.CodeAnalysis;
    using System.DirectoryServices;
    using System.DirectoryServices.Protocols;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Permissions;
    using System.Security.Principal;
    using System.Text;
    using System.Web;
    using EvneNo.Config;
    using EvneNo.Globalization;
    using EvneNo.Security;

    /// <summary>
    /// Base class for AD system users.
    /// </summary>
    [SuppressMessage("Microsoft.Security", "CA2135:SecurityRuleSetLevel2MethodsShouldNotBeProtectedWithLinkDemandsFxCopRule")]
    [DirectoryServicesPermission(SecurityAction.LinkDemand, Unrestricted = true)]
    [AspNetHostingPermission(SecurityAction.LinkDemand, Level = AspNetHostingPermissionLevel.Minimal)]
    [DirectoryServicesPermission(SecurityAction.InheritanceDemand, Unrestricted = true)]
    [AspNetHostingPermission(SecurityAction.InheritanceDemand, Level = AspNetHostingPermissionLevel.Minimal)]
    public class ADSystemUsersServiceBase : IDisposable
    {
        /// <summary>
        /// Max password length.
        /// </summary>
        private const int MaxPasswordLength = 128;

        /// <summary>
        /// Handlers keyed by Forest.Server, compared without regard to case. A forest whose handler
        /// failed to build has no entry, so it is skipped by searches and ValidateUser returns
        /// false for its users. The whole map is emptied and refilled whenever LdapHelper reports
        /// that its forest information was disposed.
        /// </summary>
        private readonly Dictionary<string, ForestHandler> forestHandlers = new Dictionary<string, ForestHandler>(StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// Initializes a new instance of the <see cref="ADSystemUsersServiceBase"/> class.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Will be disposed along with this object.")]
        public ADSystemUsersServiceBase()
        {
            // The configuration is checked before any handler is built, so an invalid
            // configuration throws here without subscribing to the event.
            if (!ConfigHelper.GetActiveDirectoryConfiguration().IsValid)
            {
                throw new ProviderException("The AD configuration is invalid.");
            }

            // Handlers are built first and the event is subscribed after that; the subscription
            // holds a reference to this instance until Dispose(true) removes it.
            this.Initialize();
            LdapHelper.CurrentForestsInfoDisposed += this.OnCurrentForestsInfoDisposed;
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        private void Initialize()
        {
            // ExecuteInContext hands the current forest infos to the callback, and one handler is
            // built for each of them.
            LdapHelper.ExecuteInContext(
                forests =>
                    {
                        foreach (var forestInfo in forests)
                        {
                            var forest = forestInfo.Forest;
                            // Each forest is built on its own: a failure is logged and only that
                            // forest is left out. If two forests share a server name, the later
                            // one overwrites the earlier entry.
                            try
                            {
                                this.forestHandlers[forest.Server] = new ForestHandler(forestInfo);
                            }
                            catch (Exception ex)
                            {
                                ex.LogException("Forest {0} failed to initialize.", null, forest.Name);
                            }
                        }
                    });
        }

        /// <summary>
        /// Runs when LdapHelper disposes its forest information. Old handlers are always released,
        /// because they wrap the disposed infos. They are rebuilt from the new infos unless
        /// ultimateDispose is set, in which case the map stays empty.
        /// </summary>
        private void OnCurrentForestsInfoDisposed(bool ultimateDispose)
        {
            this.DisposeForestsHandlers();

            if (!ultimateDispose)
            {
                this.Initialize();
            }
        }

        /// <summary>
        /// Same as the two-argument overload with escapeWildChar true, so '*' is matched literally
        /// rather than as a wildcard.
        /// </summary>
        internal static string GetEscapedFilterValue(string filterValue)
        {
            return GetEscapedFilterValue(filterValue, true);
        }

        /// <summary>
        /// Escapes LDAP filter special characters as a backslash plus two hex digits. With
        /// escapeWildChar true, "a(b*" becomes "a\28b\2A". With it false, '*' stays a wildcard and
        /// an already escaped "\2A" or "\2a" passes through, so "x*\2a" is returned unchanged. A
        /// lone backslash such as the one in "x\y" still becomes "x\5Cy".
        /// </summary>
        internal static string GetEscapedFilterValue(string filterValue, bool escapeWildChar)
        {
            var specialChars = new[] { '(', ')', '*', '\\' };
            var specialCharsExceptWildChar = new[] { '(', ')', '\\' };

            // The index of the first character that needs escaping. Everything before it is copied
            // in one piece; -1 means the input needs no escaping and is returned as it is.
            int length = escapeWildChar ? filterValue.IndexOfAny(specialChars) : filterValue.IndexOfAny(specialCharsExceptWildChar);
            if (length == -1)
            {
                return filterValue;
            }

            // The capacity is only a starting size. Each escaped character grows from one to three
            // characters, and the builder expands as needed.
            var result = new StringBuilder(2 * filterValue.Length);
            result.Append(filterValue.Substring(0, length));

            for (int i = length; i < filterValue.Length; ++i)
            {
                switch (filterValue[i])
                {
                    case '(':
                        result.Append(@"\28");
                        break;
                    case ')':
                        result.Append(@"\29");
                        break;
                    case '*':
                        // Only in wildcard-preserving mode is the asterisk written as it is.
                        if (escapeWildChar)
                        {
                            result.Append(@"\2A");
                            break;
                        }

                        result.Append("*");
                        break;
                    case '\\':
                        // The length test comes first so the two look-ahead reads never go past
                        // the end. A trailing backslash, or one with fewer than two characters
                        // after it, is always escaped. In wildcard-preserving mode a "\2A"
                        // sequence keeps its backslash unescaped, and the following "2A" is copied
                        // by the default branch on the next two passes of the loop.
                        if (escapeWildChar
                            || filterValue.Length - i < 3
                            || filterValue[i + 1] != '2'
                            || (filterValue[i + 2] != 'A' && filterValue[i + 2] != 'a'))
                        {
                            result.Append(@"\5C");
                        }
                        else
                        {
                            // Only the backslash is written; the "2A" or "2a" that follows is
                            // copied by later iterations.
                            result.Append(@"\");
                        }

                        break;
                    default:
                        result.Append(filterValue[i]);
                        break;
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Converts the <see cref="Guid"/> to the its string representation for filtering, i.e. "\AB\CD\..."
        /// </summary>
        /// <param name="id">The <see cref="Guid"/> value to convert.</param>
        /// <returns>The <see cref="Guid"/> string.</returns>
        protected static string GuidToFilter(Guid id)
        {
            // Each of the 16 bytes from Guid.ToByteArray becomes a backslash and two uppercase hex
            // digits, giving a 48-character value. For example, a byte 0x0A becomes "\0A". The
            // byte order is that of ToByteArray, not that of the Guid's string form.
            var result = new StringBuilder();

            foreach (var b in id.ToByteArray())
            {
                result.AppendFormat(@"\{0:X2}", b);
            }

            return result.ToString();
        }

        /// <summary>
        /// Finds the users given criteria function in all forests.
        /// </summary>
        /// <param name="filter">The search filter.</param>
        /// <param name="single">Flag which indicates whether there should be single result or not.</param>
        /// <returns>Sequence of users.</returns>
        protected List<SystemUser> FindUsers(Func<Forest, string> filter, bool single)
        {
            // The filter is a function of the forest so each forest can plug in its own mapped
            // attribute names. GetUsersByName, for example, uses forest.UserNameAttr.
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            var result = new List<SystemUser>();

            // ToList copies the entries first, so the loop is not broken if the map is changed
            // while it runs, for instance by a reinitialization triggered by the disposal event.
            foreach (var kvp in this.forestHandlers.ToList())
            {
                var handler = kvp.Value;
                var forest = handler.Forest;

                // The filter is computed separately for each forest. sAMAccountName is not
                // requested here, so the second element of each pair is not used.
                var users = handler.FindUsers(filter(forest), single, false);

                if (users.IsEmpty())
                {
                    continue;
                }

                // In single mode the first forest that returns anything ends the search; forests
                // later in enumeration order are not queried.
                if (single)
                {
                    if (users.Count != 1)
                    {
                        throw new ApplicationException();
                    }

                    result.Add(users[0].First);
                    break;
                }

                // In multi mode the results of all forests are concatenated. The handler removes
                // duplicates only within one forest, so the same GUID found in two forests appears
                // twice.
                result.AddRange(users.Select(p => p.First));
            }

            return result;
        }

        /// <summary>
        /// Checks the supplied credentials against the specified <see cref="SystemUser"/>.
        /// </summary>
        /// <param name="user">The user for whom to validate the credentials.</param>
        /// <param name="password">The password to use for credential validation.</param>
        /// <returns>True if credentials are valid otherwise - false.</returns>
        [SuppressMessage("Microsoft.Security", "CA2135:SecurityRuleSetLevel2MethodsShouldNotBeProtectedWithLinkDemandsFxCopRule")]
        [DirectoryServicesPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        [DirectoryServicesPermission(SecurityAction.InheritanceDemand, Unrestricted = true)]
        public bool ValidateUser(SystemUser user, string password)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }

            // The forest comes from the user object itself. The password is checked only in that
            // forest, never across all forests.
            var forest = user.GetForest();

            // An unknown forest, or one with no working handler, counts as a failed validation
            // rather than an error.
            if (forest == null)
            {
                return false;
            }

            ForestHandler handler;

            if (!this.forestHandlers.TryGetValue(forest.Server, out handler))
            {
                return false;
            }

            // The handler searches for the user again and binds with the password. LDAP errors
            // other than invalid credentials propagate to the caller.
            return handler.ValidateCredentials(user, password);
        }

        /// <summary>
        /// Gets the users for the specified name.
        /// </summary>
        /// <param name="name">The user name.</param>
        /// <returns>The user for the specified name.</returns>
        public List<SystemUser> GetUsersByName(string name)
        {
            // Null or empty input returns null, not an empty list, so callers must handle both
            // null and an empty list.
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            // A name that is not an LDAP path is treated as a plain user name. It is escaped with
            // wildcards included, so "j*" matches only the literal text "j*".
            var type = LdapHelper.GetPathRootType(name);
            if (type == LdapPathRootType.None)
            {
                string nameValue = GetEscapedFilterValue(name);

                return this.FindUsers(forest => "(" + forest.UserNameAttr + "=" + nameValue + ")", false);
            }

            // For an LDAP path, the server part chooses the forest. If no handler's forest matches
            // that server, the result is null.
            string serverName = LdapHelper.GetServerPart(name);

            var handler = this.forestHandlers.Select(p => p.Value).FirstOrDefault(f => f.Forest.AreServersEqual(serverName));
            if (handler == null)
            {
                return null;
            }

            Guid id;

            // The object at the path is opened only to read its objectGUID, and the entry is
            // released before the search. Reading the property is asked to throw if the value is
            // missing.
            using (DirectoryEntryHolder holder = handler.DirectoryInfo.CreateEntryHolder(name, true))
            {
                id = new Guid((byte[])PropertyManager.GetPropertyValue(holder.Object, "objectGUID", true));
            }

            // The GUID is then searched through every forest with the usual rules. An object that
            // exists but is not a person/user, or lies outside the allowed split paths, gives an
            // empty list.
            var user = GetUser(id);
            return user != null ? new List<SystemUser> { user } : new List<SystemUser>();
        }

        /// <summary>
        /// Gets the users from the specified identifier.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>The first found user.</returns>
        [DirectoryServicesPermission(SecurityAction.Demand, Unrestricted = true)]
        [DirectoryServicesPermission(SecurityAction.Assert, Unrestricted = true)]
        [DirectoryServicesPermission(SecurityAction.InheritanceDemand, Unrestricted = true)]
        public SystemUser GetUser(Guid id)
        {
            // The same GUID filter is used in every forest; forest-specific attributes are not
            // needed.
            string filter = "(objectGUID=" + GuidToFilter(id) + ")";

            // Single mode returns the match from the first forest that has one, or null when no
            // forest has one.
            return this.FindUsers(forest => filter, true).FirstOrDefault();
        }

        /// <summary>
        /// Each handler releases its cached LDAP connection before the map is cleared. Until
        /// Initialize runs again, searches return nothing and validations return false.
        /// </summary>
        private void DisposeForestsHandlers()
        {
            foreach (var kvp in this.forestHandlers)
            {
                kvp.Value.Dispose();
            }

            this.forestHandlers.Clear();
        }

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            // Standard dispose pattern: the managed cleanup runs in Dispose(true), and
            // finalization is suppressed afterwards.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        /// <param name="disposing">Flag which indicates whether this method is called by user code or not.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Without disposing the method does nothing: both the event subscription and the
            // handlers are managed objects.
            if (!disposing)
            {
                return;
            }

            // Unsubscribing first stops a later disposal event from rebuilding handlers on an
            // instance that has already been disposed.
            LdapHelper.CurrentForestsInfoDisposed -= this.OnCurrentForestsInfoDisposed;
            this.DisposeForestsHandlers();
        }

        /// <summary>
        /// Works with one forest's directory: the constructor checks the attribute mappings against
        /// the schema and opens an LDAP connection for binds. After that the handler serves GUID
        /// and filter searches, split-path filtering and password checks.
        /// </summary>
        private sealed class ForestHandler : IDisposable
        {
            /// <summary>
            /// Basic for Adam directories. For other directory types the value comes from the
            /// connection protection and non-Windows credentials. The same value is used for the
            /// cached connection and for each per-call connection.
            /// </summary>
            private readonly AuthType authTypeForValidation;

            private readonly ForestInfo forestInfo;

            /// <summary>
            /// Starts at 256 and is lowered to the schema MaxRange of the mapped email attribute
            /// when that is smaller.
            /// </summary>
            private readonly int maxEmailLength;

            /// <summary>
            /// Starts at 256 and is lowered to the schema MaxRange of the mapped user name
            /// attribute when that is smaller.
            /// </summary>
            private readonly int maxUserNameLength;

            /// <summary>
            /// True only when the user name attribute is sAMAccountName. The bind credentials then
            /// carry the directory's domain name separately.
            /// </summary>
            private readonly bool userNameIsSamAccountName;

            /// <summary>
            /// True by default and set to false only when the user name attribute is
            /// sAMAccountName, so the two flags are never both true.
            /// </summary>
            private readonly bool userNameIsUpn;

            /// <summary>
            /// Created at the end of the constructor. It is reused for binds only when concurrent
            /// binds are supported, and it is released and set to null in Dispose.
            /// </summary>
            private LdapConnection connection;

            [SuppressMessage("Microsoft.Performance", "CA1820:TestForEmptyStringsUsingStringLength", Justification = "This is intentional")]
            public ForestHandler(ForestInfo forestInfo)
            {
                if (forestInfo == null)
                {
                    throw new ArgumentNullException("forestInfo");
                }

                // The forest info is checked before any field is set or the schema is read.
                forestInfo.CheckIfValid();
                this.forestInfo = forestInfo;
                this.maxUserNameLength = 256;
                this.maxEmailLength = 256;
                this.userNameIsUpn = true;

                try
                {
                    // Maps each mapping setting to the schema syntax it requires.
                    var syntaxes = new Hashtable
                                              {
                                                  { "attributeMapUsername", "DirectoryString" },
                                                  { "attributeMapEmail", "DirectoryString" }
                                              };

                    // Attributes this code already reads. A custom mapping may not reuse any of
                    // them, and the lookup ignores case. Which disabled-flag attribute is used
                    // depends on whether the directory is AD. Only the email mapping is checked
                    // against this set; the user name mapping is checked against a fixed list.
                    var allAttributesInUse = new Hashtable(StringComparer.OrdinalIgnoreCase)
                                                 {
                                                     {
                                                         "objectClass",
                                                         null
                                                     },
                                                     { "objectGUID", null },
                                                     { "msDS-User-Account-Control-Computed", null },
                                                     { "lockoutTime", null },
                                                     {
                                                         this.DirectoryInfo.DirectoryType == DirectoryType.AD
                                                             ? "userAccountControl"
                                                             : "msDS-UserAccountDisabled",
                                                         null
                                                     }
                                                 };

                    int maxLength;
                    // The user class's mandatory and optional attributes are read from the schema
                    // once and used for every mapping check.
                    var userObjectAttributes = this.GetUserObjectAttributes();

                    // With no user name mapping, validation is skipped and the limit stays at 256.
                    if (!this.Forest.UserNameAttr.IsNullOrEmpty())
                    {
                        this.ValidateSchemaMapping(
                                allAttributesInUse,
                                syntaxes,
                                userObjectAttributes,
                                "attributeMapUsername",
                                this.Forest.UserNameAttr,
                                out maxLength);

                        // Added after validation, so the email check below rejects an email
                        // mapping equal to the user name attribute. For example, a schema MaxRange
                        // of 64 lowers the limit to 64, 1024 leaves it at 256, and -1 means no
                        // range was read.
                        allAttributesInUse.Add(this.Forest.UserNameAttr, null);
                        if (maxLength != -1 && maxLength < this.maxUserNameLength)
                        {
                            this.maxUserNameLength = maxLength;
                        }
                    }

                    if (!this.Forest.UserEmailAttr.IsNullOrEmpty())
                    {
                        this.ValidateSchemaMapping(
                                allAttributesInUse,
                                syntaxes,
                                userObjectAttributes,
                                "attributeMapEmail",
                                this.Forest.UserEmailAttr,
                                out maxLength);

                        // Same clamping rule as for the user name, applied to the email limit.
                        allAttributesInUse.Add(this.Forest.UserEmailAttr, null);
                        if (maxLength != -1 && maxLength < this.maxEmailLength)
                        {
                            this.maxEmailLength = maxLength;
                        }
                    }

                    // The mapping switches the bind name format in ValidateCredentials from UPN to
                    // a domain plus account name.
                    if (this.Forest.UserNameAttr.EqualsOrdinalIgnoreCase("sAMAccountName"))
                    {
                        this.userNameIsSamAccountName = true;
                        this.userNameIsUpn = false;
                    }

                    this.authTypeForValidation = this.DirectoryInfo.DirectoryType == DirectoryType.Adam
                                                     ? AuthType.Basic
                                                     : this.DirectoryInfo.GetLdapAuthenticationTypes(
                                                         this.DirectoryInfo.ConnectionProtection, CredentialsType.NonWindows);

                    // Opened last, after every schema check has passed.
                    this.connection = this.DirectoryInfo.CreateNewLdapConnection(this.authTypeForValidation);
                }
                catch
                {
                    // On any failure the forest's directory information, which this handler shares
                    // with forestInfo, is disposed and the exception is rethrown. Initialize
                    // catches it and logs it.
                    this.DirectoryInfo.Dispose();
                    throw;
                }
            }

            public DirectoryInformation DirectoryInfo
            {
                get
                {
                    return this.forestInfo.DirectoryInfo;
                }
            }

            /// <summary>
            /// Collects the names of every mandatory and optional attribute of the schema's user
            /// class into a set that ignores case. It binds with the directory's configured user
            /// name, password and authentication types.
            /// </summary>
            private Hashtable GetUserObjectAttributes()
            {
                using (var entry = new DirectoryEntry(
                    this.DirectoryInfo.GetADsPath("schema", false) + "/user",
                    this.DirectoryInfo.GetUserName(),
                    this.DirectoryInfo.GetPassword(),
                    this.DirectoryInfo.AuthenticationTypes))
                {
                    object value = null;
                    bool isComException = false;
                    var allAttributes = new Hashtable(StringComparer.OrdinalIgnoreCase);

                    try
                    {
                        // ADSI returns either a collection or a single value. One specific COM
                        // error code is treated as "no value" and skipped; any other COM error
                        // propagates.
                        value = entry.InvokeGet("MandatoryProperties");
                    }
                    catch (COMException ex)
                    {
                        if (ex.ErrorCode != unchecked((int)0x8000500D))
                        {
                            throw;
                        }

                        isComException = true;
                    }

                    if (!isComException)
                    {
                        // A multi-valued result is added name by name. A single value is added
                        // directly, with a duplicate check.
                        var attributes = value as ICollection;
                        if (attributes != null)
                        {
                            foreach (string attribute in attributes)
                            {
                                if (!allAttributes.Contains(attribute))
                                {
                                    allAttributes.Add(attribute, null);
                                }
                            }
                        }
                        else if (!allAttributes.Contains(value))
                        {
                            allAttributes.Add(value, null);
                        }
                    }

                    // The flag is reset so the mandatory-property result does not affect how the
                    // optional properties are handled.
                    isComException = false;

                    try
                    {
                        value = entry.InvokeGet("OptionalProperties");
                    }
                    catch (COMException ex)
                    {
                        if (ex.ErrorCode != unchecked((int)0x8000500D))
                        {
                            throw;
                        }

                        isComException = true;
                    }

                    if (!isComException)
                    {
                        var attributes = value as ICollection;

                        if (attributes != null)
                        {
                            foreach (string attribute in attributes)
                            {
                                if (!allAttributes.Contains(attribute))
                                {
                                    allAttributes.Add(attribute, null);
                                }
                            }

                            // Returning here gives the same set as the final return; both paths
                            // hold the union of mandatory and optional attributes.
                            return allAttributes;
                        }

                        if (!allAttributes.Contains(value))
                        {
                            allAttributes.Add(value, null);
                        }
                    }

                    return allAttributes;
                }
            }

            /// <summary>
            /// Checks one attribute mapping against the schema and returns the attribute's
            /// MaxRange, or -1. The user name may only map to userPrincipalName on non-AD
            /// directories, and to sAMAccountName or userPrincipalName on AD. Any other mapping
            /// must be unused so far, must exist on the user class, must be single-valued and must
            /// have the expected syntax.
            /// </summary>
            private void ValidateSchemaMapping(
                Hashtable attributesInUse,
                Hashtable syntaxes,
                Hashtable userObjectAttributes,
                string valueName,
                string attributeName,
                out int maxLength)
            {
                if (valueName.EqualsOrdinal("attributeMapUsername"))
                {
                    if (this.DirectoryInfo.DirectoryType != DirectoryType.AD)
                    {
                        if (!attributeName.EqualsOrdinalIgnoreCase("userPrincipalName"))
                        {
                            throw new ProviderException(SR.GetString("ADMembership_Username_mapping_invalid_ADAM"));
                        }
                    }
                    else
                    {
                        if (!attributeName.EqualsOrdinalIgnoreCase("sAMAccountName")
                            && !attributeName.EqualsOrdinalIgnoreCase("userPrincipalName"))
                        {
                            throw new ProviderException(SR.GetString("ADMembership_Username_mapping_invalid"));
                        }
                    }
                }
                else
                {
                    // Uniqueness is checked against the attributes already collected. This
                    // includes the user name attribute, which the constructor adds before the
                    // email check.
                    if (attributesInUse.Contains(attributeName))
                    {
                        throw new ProviderException(SR.GetString("ADMembership_mapping_not_unique", valueName, attributeName));
                    }

                    if (!userObjectAttributes.Contains(attributeName))
                    {
                        throw new ProviderException(
                            SR.GetString("ADMembership_MappedAttribute_does_not_exist_on_user", attributeName, valueName));
                    }
                }

                try
                {
                    using (var entry = new DirectoryEntry(
                        this.DirectoryInfo.GetADsPath("schema", false) + "/" + attributeName,
                        this.DirectoryInfo.GetUserName(),
                        this.DirectoryInfo.GetPassword(),
                        this.DirectoryInfo.AuthenticationTypes))
                    {
                        // The required syntax comes from the syntaxes table by mapping name. A
                        // mapping with no table entry would be compared with null and rejected.
                        string syntax = (string)entry.InvokeGet("Syntax");

                        if (!syntax.EqualsOrdinalIgnoreCase((string)syntaxes[valueName]))
                        {
                            throw new ProviderException(
                                SR.GetString("ADMembership_Wrong_syntax", valueName, syntaxes[valueName]));
                        }

                        // -1 means no limit was read. MaxRange is asked for only on
                        // DirectoryString attributes, and one specific COM error, wrapped in a
                        // TargetInvocationException, leaves it at -1.
                        maxLength = -1;
                        if (syntax.EqualsOrdinalIgnoreCase("DirectoryString"))
                        {
                            try
                            {
                                maxLength = (int)entry.InvokeGet("MaxRange");
                            }
                            catch (TargetInvocationException ex)
                            {
                                if (!(ex.InnerException is COMException)
                                    || ((COMException)ex.InnerException).ErrorCode != unchecked((int)0x8000500D))
                                {
                                    throw;
                                }
                            }
                        }

                        // The user name mapping is exempt from the single-valued check; every
                        // other mapping must be single-valued.
                        if (!valueName.EqualsOrdinal("attributeMapUsername") && (bool)entry.InvokeGet("MultiValued"))
                        {
                            throw new ProviderException(SR.GetString("ADMembership_attribute_not_single_valued", valueName));
                        }
                    }
                }
                catch (COMException ex)
                {
                    // Only this COM code, raised while reading the attribute's schema entry,
                    // becomes a "does not exist" ProviderException with the original as inner
                    // exception. ProviderExceptions thrown above are not COMExceptions and pass
                    // straight through.
                    if (ex.ErrorCode == unchecked((int)0x80005000))
                    {
                        throw new ProviderException(
                            SR.GetString("ADMembership_MappedAttribute_does_not_exist", attributeName, valueName), ex);
                    }

                    throw;
                }
            }

            public Forest Forest
            {
                get
                {
                    return this.forestInfo.Forest;
                }
            }

            /// <summary>
            /// Rejects null, empty or whitespace-only passwords, and passwords longer than maxSize.
            /// The length is counted before trimming, so " a " passes. A maxSize of zero or less
            /// disables the length check; with 128, a 129-character password fails.
            /// </summary>
            private static bool ValidatePassword(string password, int maxSize)
            {
                if (password == null)
                {
                    return false;
                }

                if (password.Trim().Length < 1)
                {
                    return false;
                }

                if (maxSize > 0 && password.Length > maxSize)
                {
                    return false;
                }

                return true;
            }

            public bool ValidateCredentials(SystemUser user, string password)
            {
                // A bad password is rejected without contacting the directory.
                if (!ValidatePassword(password, MaxPasswordLength))
                {
                    return false;
                }

                // The user is fetched again by GUID so the lock state and name are current.
                // sAMAccountName is requested because it may be needed for the bind name.
                // Split-path rules apply here too, so a user outside them fails validation.
                var findResult = this.FindUsers(
                        "(objectGUID="
                        + GuidToFilter(user.Id) + ")",
                        true,
                        true)
                    .FirstOrDefault();

                if (findResult == null)
                {
                    return false;
                }

                // From here on the directory's copy replaces the caller's object.
                user = findResult.First;
                if (user.IsLocked)
                {
                    return false;
                }

                string userName = findResult.Second;

                string upn;

                if (this.DirectoryInfo.DirectoryType == DirectoryType.AD && this.userNameIsUpn)
                {
                    if (user.Name.IsNullOrEmpty() || user.Name.IndexOf('@') == -1)
                    {
                        if (!userName.IsNullOrEmpty())
                        {
                            upn = this.DirectoryInfo.DomainName + @"\" + userName;
                        }
                        else
                        {
                            upn = user.Name;
                        }
                    }
                    else
                    {
                        upn = user.Name;
                    }
                }
                else
                {
                    upn = user.Name;
                }

                // With the sAMAccountName mapping the domain name is passed as the credential's
                // domain. Otherwise GetCredentialsWithDomain builds the credential from the name
                // and password.
                var credentials = this.userNameIsSamAccountName
                                      ? new NetworkCredential(upn, password, this.DirectoryInfo.DomainName)
                                      : DirectoryInformation.GetCredentialsWithDomain(new NetworkCredential(upn, password));

                // When concurrent binds are supported, the cached connection is rebound for each
                // check. Otherwise a fresh connection is opened and released for each call.
                if (this.DirectoryInfo.ConcurrentBindSupported)
                {
                    try
                    {
                        this.connection.Bind(credentials);
                        return true;
                    }
                    catch (LdapException ex)
                    {
                        // Only invalid credentials map to false; other LDAP failures, such as an
                        // unreachable server, propagate to the caller.
                        if (ex.ErrorCode != 0x31) // LDAP_INVALID_CREDENTIALS
                        {
                            throw;
                        }

                        return false;
                    }
                }
                else
                {
                    // A fresh connection uses the same authentication type as the cached one and
                    // is released after a single bind.
                    using (var connection = this.DirectoryInfo.CreateNewLdapConnection(this.authTypeForValidation))
                    {
                        try
                        {
                            connection.Bind(credentials);
                        }
                        catch (LdapException ex)
                        {
                            if (ex.ErrorCode != 0x31) // LDAP_INVALID_CREDENTIALS
                            {
                                throw;
                            }

                            return false;
                        }
                    }

                    return true;
                }
            }

            [SuppressMessage("Microsoft.Maintainability", "CA1500:VariableNamesShouldNotMatchFieldNames", MessageId = "CS$<>8__locals1", Justification = "CA bug")]
            public List<Pair<SystemUser, string>> FindUsers(string filter, bool singleResult, bool retrieveSamAccountName)
            {
                var ret = new List<Pair<SystemUser, string>>();

                using (var entry = this.DirectoryInfo.CreateEntryHolder(null, false))
                {
                    using (var searcher = this.DirectoryInfo.CreateSearcher(entry.Object))
                    {
                        searcher.SearchScope = System.DirectoryServices.SearchScope.Subtree;
                        // The caller's filter is ANDed with the person/user clauses, so it must be
                        // a complete parenthesized filter, or empty.
                        searcher.Filter = "(&(objectCategory=person)(objectClass=user)" + filter + ")";

                        this.DirectoryInfo.AddUserPropertiesToLoad(searcher);

                        // sAMAccountName is added only when requested and when it is not already
                        // the mapped user name attribute.
                        if (retrieveSamAccountName
                            && !this.Forest.UserNameAttr.EqualsIgnoreCase("sAMAccountName"))
                        {
                            searcher.PropertiesToLoad.Add("sAMAccountName");
                        }

                        // With no split paths, every search result is accepted. Otherwise a result
                        // must lie under a non-group path or be a direct or nested member of one
                        // of the group paths.
                        var splitPaths = this.Forest.GetSplitUsersPaths(this.DirectoryInfo);

                        var userGroupPaths = splitPaths.IsEmpty() ? null : splitPaths.Where(s => s.IsGroup).ToList();

                        // Caches each group's expanded user DNs, by group name, for this call
                        // only. It is filled only in multi mode, so a group is expanded once no
                        // matter how many results need checking.
                        var groupUserPaths = new Dictionary<string, List<string>>();

                        Action<SearchResult> handleResult = result =>
                        {
                            if (result == null)
                            {
                                return;
                            }

                            if (!splitPaths.IsEmpty())
                            {
                                // The host is removed so paths are compared by DN alone.
                                string resultUserPath = LdapHelper.TrimHost(result.Path);

                                var foundInUserPaths = LdapHelper.FindIncluded(
                                        resultUserPath, splitPaths.Where(s => !s.IsGroup), p => p.Path, true);
                                if (foundInUserPaths == null)
                                {
                                    // A result outside every container path, with no group paths
                                    // configured, is rejected.
                                    if (userGroupPaths.IsEmpty())
                                    {
                                        return;
                                    }

                                    bool found = false;

                                    string pathToMatch = LdapHelper.TrimHost(result.Path);

                                    Func<List<string>, bool> predicate =
                                        paths => !paths.IsEmpty() && LdapHelper.IsIncluded(pathToMatch, paths, true);

                                    foreach (var group in userGroupPaths)
                                    {
                                        if (found)
                                        {
                                            break;
                                        }

                                        List<string> groupUsers;

                                        // A cache hit decides membership without querying the
                                        // directory again.
                                        if (!singleResult && groupUserPaths.TryGetValue(group.Name, out groupUsers))
                                        {
                                            found = predicate(groupUsers);
                                            continue;
                                        }

                                        groupUsers = singleResult ? null : new List<string>();

                                        // The starting group DN is built by joining group.Path's
                                        // components in reverse order.
                                        string startPath = LdapHelper.JoinDNs(
                                            group.Path.AsEnumerable().Reverse());

                                        var queue = new Queue<string>();
                                        queue.Enqueue(startPath);
                                        var visited = new HashSet<string>(queue, StringComparer.OrdinalIgnoreCase);
                                        // Breadth-first expansion: nested groups are queued once each,
                                        // so cyclic nesting ends, and users are checked or collected.
                                        // In single mode the loop stops at the first level that
                                        // contains the user, and nothing is cached.
                                        while (queue.Count > 0)
                                        {
                                            // Each member comes back as a pair: its DN, and
                                            // whether it is a user (true) or a group (false).
                                            var members = this.ListMembers(queue.Dequeue());

                                            // visited.Add inside the filter both tests and records
                                            // each group, so every nested group is queued at most
                                            // once.
                                            members.Where(g => !g.Second && visited.Add(g.First)).ForEach(g => queue.Enqueue(g.First));

                                            var users = members.Where(g => g.Second).Select(g => g.First);

                                            if (singleResult)
                                            {
                                                if (!predicate(users.ToList()))
                                                {
                                                    continue;
                                                }

                                                found = true;
                                                break;
                                            }

                                            // Multi mode collects users from every level. The list
                                            // can repeat users reached through several groups
                                            // until it is deduplicated below.
                                            groupUsers.AddRange(users);
                                        }

                                        if (!singleResult)
                                        {
                                            // The deduplicated list is cached. Membership is then
                                            // tested against the full list collected for this
                                            // group.
                                            groupUserPaths[group.Name] = groupUsers.Distinct().ToList();
                                            found = predicate(groupUsers);
                                        }
                                    }

                                    if (!found)
                                    {
                                        return;
                                    }
                                }
                            }

                            // CreateSystemUser may return null for a result it cannot map, and
                            // such a result is dropped.
                            var pair = new Pair<SystemUser, string>(this.DirectoryInfo.CreateSystemUser(result), null);

                            if (pair.First == null)
                            {
                                return;
                            }

                            // Duplicates are found by Id with a linear scan of the results so far.
                            if (ret.Any(p => p.First.Id == pair.First.Id))
                            {
                                return;
                            }

                            if (retrieveSamAccountName)
                            {
                                var values = result.Properties["sAMAccountName"];
                                // The first value is taken; if the property is missing or empty,
                                // the second element stays null.
                                pair.Second = values != null && values.Count > 0 ? values[0] as string : null;
                            }

                            ret.Add(pair);
                        };

                        if (singleResult)
                        {
                            // FindOne may return null, which the handler ignores, leaving the list
                            // empty.
                            handleResult(searcher.FindOne());
                        }
                        else
                        {
                            // The result collection is disposed after enumeration, which releases
                            // the underlying search.
                            using (var results = searcher.FindAll())
                            {
                                foreach (SearchResult result in results)
                                {
                                    handleResult(result);
                                }
                            }
                        }
                    }
                }

                return ret;
            }

            /// <summary>
            /// Lists a group's direct members. Each one is looked up to read its objectClass and
            /// returned as a host-free DN paired with true for a user or false for a group.
            /// </summary>
            private IList<Pair<string, bool>> ListMembers(string dn)
            {
                var ret = new List<Pair<string, bool>>();

                var directoryInfo = this.forestInfo.DirectoryInfo;

                // Each member is looked up on its own. A failure is logged with the member and
                // group DNs and skipped, so one unreadable member does not end the expansion.
                foreach (var userPath in LdapHelper.LoadMemberPaths(directoryInfo, dn, new DummyThreadedProcessor()))
                {
                    try
                    {
                        LdapHelper.FindObject(
                                directoryInfo,
                                directoryInfo.GetADsPath(userPath, false),
                                searcher => { searcher.PropertiesToLoad.Add("objectClass"); },
                                result =>
                                {
                                    var values = result.Properties["objectClass"];
                                    if (values == null)
                                    {
                                        return;
                                    }

                                    string path = LdapHelper.TrimHost(result.Path);

                                    // The group check comes first, so an object whose classes
                                    // include both "group" and "user" is expanded as a group.
                                    // Computers, whose classes include "user", and objects with
                                    // neither class are dropped.
                                    if (values.Contains("group"))
                                    {
                                        ret.Add(new Pair<string, bool>(path, false));
                                    }
                                    else if (values.Contains("user") && !values.Contains("computer"))
                                    {
                                        ret.Add(new Pair<string, bool>(path, true));
                                    }
                                },
                                true);
                    }
                    catch (Exception ex)
                    {
                        ex.LogException(
                            new Dictionary<string, object>
                                {
                                    { "Path", userPath },
                                    { "DN", dn }
                                });
                    }
                }

                return ret;
            }

            /// <summary>
            /// Releases only the cached connection; the shared directory information is not
            /// disposed here. A second call does nothing because the field is set to null.
            /// </summary>
            public void Dispose()
            {
                if (this.connection != null)
                {
                    this.connection.Dispose();
                    this.connection = null;
                }
            }
        }
    }
}
