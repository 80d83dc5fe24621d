/*
 * Ensures no two public static members of a type share a name. It collects each name in a list and
 * throws ApplicationException on the first repeat. A type with no such members passes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace EvneNo {
    public static class ClassUtility {
        public static void ValidateUniqueKeys(Type type) {
            if(type == null) {
                throw new ArgumentNullException(nameof(type));
            }
            var keys = new List<string>();
            foreach(var info in type.GetMembers(BindingFlags.Static | BindingFlags.Public |
                                                BindingFlags.GetField)) {
                if(keys.Contains(info.Name)) {
                    throw new ApplicationException(string.Format("The keys in the '{0}' type are not unique.", type.Name));
                }
                keys.Add(info.Name);
            }
        }
    }
}
