/*
 * Reads and writes ExpandoObject members by name through its IDictionary view. Setting adds or
 * replaces the member, while getting a name that is not present throws from the dictionary
 * indexer.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace EvneNo {
    public static class ExpandoObjectExtensions {
        public static void SetProperty(this ExpandoObject expando, string name, object value) {
            if(expando == null) {
                throw new ArgumentNullException(nameof(expando));
            }
            ((IDictionary<string, object>)expando)[name] = value;
        }

        public static object GetProperty(this ExpandoObject expando, string name) {
            if(expando == null) {
                throw new ArgumentNullException(nameof(expando));
            }
            return ((IDictionary<string, object>)expando)[name];
        }
    }
}
