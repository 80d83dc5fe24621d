/*
 * Provides general sequence and list helpers: joining items into text with a delimiter, emptiness
 * and uniqueness checks, list comparison, per-element actions, an order-independent hash and
 * single-element lookup. The string Join overloads all build on the StringBuilder overload. That
 * overload routes each item's delimiter append through a FirstActionSkipper before appending the
 * item itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EvneNo {
    public static class EnumerableExtensions {
        public static void Join<T>(this IEnumerable<T> source, string delimiter, StringBuilder builder){
            source.Join(delimiter, builder, null);
        }
        public static void Join<T>(this IEnumerable<T> source, string delimiter,
            StringBuilder builder, Func<T, string> modifier) {
            // A null source appends nothing and is not an error, but a null builder is. A null
            // item without a modifier adds nothing beyond its delimiter.
            if(source == null) {
                return;
            }
            if(builder == null) {
                throw new ArgumentNullException(nameof(builder));
            }
            var skipBefore = new FirstActionSkipper();
            // ReSharper disable once PossibleMultipleEnumeration
            foreach(var s in source) {
                skipBefore.Action(() => builder.Append(delimiter));
                builder.Append(modifier == null ? s?.ToString() : modifier(s));
            }
        }

        /// <summary>
        /// The cast selects the modifier overload, since a bare null would be ambiguous with the
        /// StringBuilder one.
        /// </summary>
        public static string Join<T>(this IEnumerable<T> source, string delimiter) {
            return source.Join(delimiter, (Func<T, string>)null);
        }

        /// <summary>
        /// A null source gives an empty string.
        /// </summary>
        public static string Join<T>(this IEnumerable<T> source, string delimiter,
            Func<T, string> modifier) {
            var builder = new StringBuilder();
            // ReSharper disable once PossibleMultipleEnumeration
            source.Join(delimiter, builder, modifier);
            return builder.ToString();
        }

        /// <summary>
        /// Treats a null collection as empty.
        /// </summary>
        public static bool IsEmpty<T>(this ICollection<T> source) {
            return source == null || source.Count == 0;
        }

        /// <summary>
        /// Uses the list's own Contains, so equality follows T's default comparison; the result
        /// tells whether the value was added.
        /// </summary>
        public static bool AddUnique<T>(this IList<T> source, T value) {
            if(source == null) {
                throw new ArgumentNullException(nameof(source));
            }
            if(source.Contains(value)) {
                return false;
            }
            source.Add(value);
            return true;
        }

        /// <summary>
        /// Same as above with the given comparer; LINQ's Contains uses the default comparer when
        /// this one is null.
        /// </summary>
        public static bool AddUnique<T>(this IList<T> source, T value, IEqualityComparer<T> comparer) {
            if(source == null) {
                throw new ArgumentNullException(nameof(source));
            }
            if(source.Contains(value, comparer)) {
                return false;
            }
            source.Add(value);
            return true;
        }

        /// <summary>
        /// Two null lists are equal, and null never equals a non-null list. The Count check
        /// short-circuits before the element-by-element SequenceEqual.
        /// </summary>
        public static bool Compare<T>(this IList<T> source, IList<T> array) {
            return source != null
                ? source.Count == array?.Count && source.SequenceEqual(array)
                : array == null;
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action) {
            if(source == null) {
                throw new ArgumentNullException(nameof(source));
            }
            if(action == null) {
                throw new ArgumentNullException(nameof(action));
            }
            // ReSharper disable once PossibleMultipleEnumeration
            foreach(var element in source) {
                action(element);
            }
        }
        /// <summary>
        /// XORs the default hash codes of all elements, so order is ignored and equal pairs cancel,
        /// e.g. {a, a, b} hashes like {b}. A null or empty sequence gives 0.
        /// </summary>
        public static int CalculateHashCode<T>(this IEnumerable<T> source) {
            return source == null
                ? 0
                : source.Aggregate(0, (current, element) => current ^ EqualityComparer<T>.Default.GetHashCode(element));
        }

        /// <summary>
        /// Returns the only element, or default(T) when the sequence is null, empty or longer than
        /// one. Lists are decided by Count, and other sequences are read at most two elements deep.
        /// </summary>
        public static T OneOrDefault<T>(this IEnumerable<T> source) {
            if(source == null){
                return default(T);
            }
            var list = source as IList<T>;
            if(list != null) {
                switch(list.Count) {
                    case 1:
                        return list[0];
                    default:
                        return default(T);
                }
            }
            using(var enumerator = source.GetEnumerator()){
                if(!enumerator.MoveNext()){
                    return default(T);
                }
                var current = enumerator.Current;
                return enumerator.MoveNext() ? default(T) : current;
            }
        }

        /// <summary>
        /// Stops at the second match; zero or several matches give default(T), which cannot be told
        /// apart from a single default element. A null predicate falls back to the overload above.
        /// </summary>
        public static T OneOrDefault<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            if(source == null){
                return default(T);
            }
            if(predicate == null){
                return source.OneOrDefault();       
            }
            var item = default(T);
            var itemFound = false;
            foreach(var element in source.Where(predicate))
            {
                if(itemFound)
                {
                    return default(T);
                }
                else
                {
                    item = element;
                    itemFound = true;                    
                }
            }
            return item;
        }
    }
}
