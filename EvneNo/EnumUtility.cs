/*
 * Turns enum values into display text and into lists of name and value pairs for presenting
 * choices. A member's text is its EnumDisplayAttribute title where one is found and asked for,
 * otherwise its ToString name passed through GetTitleFromCompoundWords, and values not defined in
 * the enum keep their raw ToString form. Flag combinations are split into single members and each
 * is named on its own. The list builders all funnel into one private reflection routine that reads
 * the enum's constant fields, drops those whose attribute hides them and converts each value with
 * a supplied function.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;

namespace EvneNo {
    public static class EnumUtility {
        [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Flags",
            Justification = "Flags is just fine here.")]
        public static string GetFlagsNamesFromValue(Enum value, bool checkDisplayAttribute = false,
            bool sort = true) {
            if(value == null) {
                return string.Empty;
            }
            var enumType = value.GetType();
            var result = new List<string>();
            // Combined flags stringify as "A, B"; each name is resolved on its own. Undefined bits
            // appear as a number and parse back unchanged.
            foreach(var name in value.ToString().Split(',')) {
                result.Add(GetNameFromValue((Enum)Enum.Parse(enumType, name.Trim()), checkDisplayAttribute));
            }
            // Sorting runs after names are resolved, so the order follows the displayed titles
            // rather than the numeric values.
            if(sort) {
                result.Sort();
            }
            return result.Join(", ");
        }

        public static string GetNameFromValue(Enum value, out EnumDisplayAttribute displayAttribute) {
            displayAttribute = null;
            if(value == null) {
                return string.Empty;
            }
            // Undefined values, such as flag combinations or numbers outside the enum, get their
            // plain ToString form.
            if(!IsDefined(value)) {
                return value.ToString();
            }
            displayAttribute = GetDisplayAttribute(value);
            // Falls back to the split compound-word name when the attribute has no title.
            return displayAttribute != null && !displayAttribute.Title.IsNullOrEmpty()
                ? displayAttribute.Title
                : GetNameFromValue(value, false);
        }

        /// <summary>
        /// Throws for a null value; for values that map to no field, the field passed on is null.
        /// </summary>
        public static T GetAttribute<T>(this Enum value) where T: Attribute {
            if(value == null) {
                throw new ArgumentNullException(nameof(value));
            }
            // Looks up the field named by ToString, which is null for undefined values.
            return TypeHelper.GetCustomAttribute<T>(value.GetType().GetField(value.ToString()), true);
        }

        public static EnumDisplayAttribute GetDisplayAttribute(this Enum value) {
            return value.GetAttribute<EnumDisplayAttribute>();
        }

        public static string GetNameFromValue(Enum value, bool checkDisplayAttribute = false) {
            if(value == null) {
                return string.Empty;
            }
            if(!IsDefined(value)) {
                return value.ToString();
            }
            // Unlike the out overload, this returns the attribute title even when the title is
            // null.
            if(checkDisplayAttribute) {
                var attribute = GetDisplayAttribute(value);
                if(attribute != null) {
                    return attribute.Title;
                }
            }
            return value.ToString().GetTitleFromCompoundWords();
        }

        public static bool IsDefined(this Enum value) {
            if(value == null) {
                throw new ArgumentNullException(nameof(value));
            }
            return Enum.IsDefined(value.GetType(), value);
        }

        /// <summary>
        /// Matching ignores case, and unknown names make Enum.Parse throw rather than return a
        /// default.
        /// </summary>
        public static T Parse<T>(string value)
            where T: struct {
            return (T)Enum.Parse(typeof(T), value, true);
        }

        public static T? TryParse<T>(string value)
            where T : struct {
            T result;
            // Enum.TryParse also accepts numeric strings for values not defined in the enum.
            return !Enum.TryParse(value, true, out result) ? (T?)null : result;
        }

        public static List<NameValuePair<int>> GetValuesAsList<T>()
            where T: struct {
            return GetValuesAsList(typeof(T));
        }

        public static List<NameValuePair<int>> GetValuesAsList(Type type) {
            // Convert.ToInt32 throws for members of a long or ulong enum whose values exceed the
            // int range.
            return GetValuesAsList(type, Convert.ToInt32);
        }

        /// <summary>
        /// Enum.ToObject does not check definedness, so GetAsEnum&lt;T&gt;(99) yields a value of 99
        /// even when no member has it.
        /// </summary>
        public static T GetAsEnum<T>(int value)
            where T: struct {
            return (T)Enum.ToObject(typeof(T), value);
        }

        /// <summary>
        /// Enum.GetValues orders members by their unsigned numeric value, not by declaration order.
        /// </summary>
        public static List<T> GetValues<T>()
                where T: struct {
            return Enum.GetValues(typeof(T)).Cast<T>().ToList();
        }

        static List<NameValuePair<T>> GetValuesAsList<T>(Type enumType, Func<object, T> valueConverter) {
            if(enumType == null) {
                throw new ArgumentNullException(nameof(enumType));
            }
            if(!enumType.IsEnum) {
                throw new ArgumentException("Type '" + enumType.Name + "' is not an enum");
            }
            if(valueConverter == null) {
                throw new ArgumentNullException(nameof(valueConverter));
            }
            // The IsLiteral filter keeps only the named constants and drops the instance field
            // that holds an enum's underlying value; GetValue on a static field ignores its
            // argument and returns the boxed enum member.
            return
                enumType.GetFields()
                    .Where(field => field.IsLiteral)
                    .Select(field => new { Attribute = TypeHelper.GetCustomAttribute<EnumDisplayAttribute>(field, true), Value = field.GetValue(enumType) })
                    .Where(field => field.Attribute == null || field.Attribute.Display)
                    .Select(field => new NameValuePair<T>(field.Attribute != null
                                                              ? field.Attribute.Title
                                                              : GetNameFromValue((Enum)field.Value), valueConverter(field.Value)))
                    .ToList();
        }

        public static List<NameValuePair<object>> GetValuesAsObjectList(Type enumType) {
            // The values stay boxed enum members, so callers get the enum type instead of a
            // number.
            return GetValuesAsList(enumType, (v) => v);
        }

        /// <summary>
        /// T has no struct constraint, so a non-enum T fails at run time with the ArgumentException
        /// from the IsEnum check rather than at compile time.
        /// </summary>
        public static List<NameValuePair<T>> GetValuesAsEnumList<T>() {
            return GetValuesAsList(typeof(T), (v) => (T)v);
        }
    }
}
