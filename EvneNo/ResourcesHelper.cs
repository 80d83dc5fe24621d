/*
 * Finds the running application's directory from the entry assembly's location, falling back to
 * the app domain's base directory when there is no entry assembly.
 */
using System;
using System.IO;
using System.Reflection;

namespace EvneNo {
    public static class ResourcesHelper {
        /// <summary>
        /// The directory of the running application.
        /// </summary>
        public static string ExecutionPath {
            get {
                var entry = Assembly.GetEntryAssembly();
                return entry != null ? Path.GetDirectoryName(entry.Location) : AppDomain.CurrentDomain.BaseDirectory;
            }
        }
    }
}
