using System;

namespace EvneNo.Security
{
    /// <summary>Authentication provider.</summary>
    public abstract class AuthProvider
    {
        /// <summary>Check is current user in admin's role.</summary>
        /// <returns>true if user matches one of the roles, false otherwise.</returns>
        /// <example>
        /// Check is current user in admin's role.
        ///
        /// bool IsUserInAdminRole();
        /// </example>
        public bool IsUserInAdminRole()
        {
            // Checks the current user, using whatever role name the subclass supplies.
            return IsUserInRole(AdministratorRoleName);
        }

        /// <summary>Check is user in admin's role.</summary>
        /// <param name="id">The user identifier.</param>
        /// <returns>true if user matches one of the roles, false otherwise.</returns>
        /// <example>
        /// Check is user in admin's role.
        ///
        /// bool IsUserInAdminRole(Guid id);
        /// </example>
        public bool IsUserInAdminRole(Guid id)
        {
            return IsUserInRole(id, AdministratorRoleName);

        }

        public abstract bool IsUserInRole(string roleName);

        public abstract bool IsUserInAnyRole(Guid id);


        public abstract bool IsUserInRole(Guid id, string roleName);

        public bool IsAdminUserName(string userName)
        {
            // The user-name match ignores case, so "ADMIN" equals "admin". SystemUser.IsAdmin
            // relies on this.
            return userName.EqualsIgnoreCase(AdministratorUserName);
        }

        protected abstract string AdministratorRoleName { get; }

        public bool IsAdminRoleName(string roleName)
        {
            // The role-name match also ignores case.
            return roleName.EqualsIgnoreCase(AdministratorRoleName);
        }

        public abstract void Authenticate(Guid userId, bool remember);

        public abstract void LogOff();

        public abstract bool VerifyCurrentSession();

        protected abstract string AdministratorUserName { get; }

        public abstract string AdministratorUserPassword { get; }

        public abstract void OnAuthenticate();
    }
}
