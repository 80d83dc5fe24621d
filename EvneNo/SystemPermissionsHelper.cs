/*
 * Computes the effective rights a Windows identity holds on a file. It reads the file's explicit
 * and inherited access rules, keeps those naming the user's own SID or one of its group SIDs, and
 * ORs allow and deny rights into separate masks. Denied bits then override allowed bits.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace EvneNo
{
    /// <summary>
    /// Standard helper functions for gathering information about file system permissions
    /// </summary>
    public static class SystemPermissionsHelper
    {
        /// <summary>
        /// Gets the file system security access rights of the specified file.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="user">The user.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">path</exception>
        /// <exception cref="ArgumentException">path</exception>
        public static FileSystemRights GetPermissions(string path, WindowsIdentity user = null)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            if (user == null)
            {
                // With no identity given, the current Windows user is checked.
                user = WindowsIdentity.GetCurrent();
            }
            FileInfo fileInfo = new FileInfo(path);
            FileSecurity accessControl = fileInfo.GetAccessControl();
            // Rules are read as SecurityIdentifier so they compare directly with the SIDs in
            // user.User and user.Groups.
            IEnumerable<AuthorizationRule> source = from AuthorizationRule rule in accessControl.GetAccessRules(true, true, typeof(SecurityIdentifier))
                                                    let groups = user.Groups
                                                    let userId = user.User
                                                    where userId.Equals(rule.IdentityReference) || groups.Contains(rule.IdentityReference)
                                                    select rule;
            // Both masks start empty, so a user with no matching rules gets no rights.
            FileSystemRights deniedRights = 0;
            FileSystemRights allowedRights = 0;
            foreach (FileSystemAccessRule item in source.Cast<FileSystemAccessRule>())
            {
                if (item.AccessControlType.Equals(AccessControlType.Deny))
                {
                    deniedRights |= item.FileSystemRights;
                }
                else if (item.AccessControlType.Equals(AccessControlType.Allow))
                {
                    allowedRights |= item.FileSystemRights;
                }
            }
            // For example, allowing ReadAndExecute and Write but denying Write yields
            // ReadAndExecute.
            return allowedRights & ~deniedRights;
        }
    }
}
