namespace EvneNo.Data
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>Represents <see cref="List{T}">List&lt;FieldOrder&gt;</see>.</summary>
    [Serializable]
    [CollectionDataContract(Namespace = Namespaces.DataContract)]
    public class FieldOrderCollection : List<FieldOrder>
    {
        /// <summary>Updates field names.</summary>
        /// <param name="map">Name mapping.</param>
        /// <exception cref="ArgumentNullException"><paramref name="map"/> is <c>null</c>.</exception>
        public void UpdateFields(Dictionary<string, string> map)
        {
            if (map == null)
                throw new ArgumentNullException("map", "map is null.");

            // The lambda reuses its parameter as the out variable, so a hit yields the mapped name
            // and a miss yields null, which leaves that field unchanged.
            UpdateFields(f => map.TryGetValue(f, out f) ? f : null);
        }

        /// <summary>Updates a named enum field using generated mapping.</summary>
        /// <typeparam name="T">Type of a enum field.</typeparam>
        /// <param name="fieldName">SQL enum field name reference.</param>
        public void UpdateEnumField<T>(SqlBuilder.SqlFieldName fieldName)
            where T: struct
        {
            UpdateEnumFields(
                new[] { new Pair<SqlBuilder.SqlFieldName, Type>(fieldName, typeof(T)) }
            );
        }

        /// <summary>Updates a list enum fields using generated mapping.</summary>
        /// <param name="fieldToEnumTypeList">SQL enum names with types.</param>
        public void UpdateEnumFields(IList<Pair<SqlBuilder.SqlFieldName, Type>> fieldToEnumTypeList)
        {
            if (fieldToEnumTypeList == null)
                throw new ArgumentNullException("fieldToEnumTypeList");

            // ToDictionary throws on two entries whose field names differ only by case, so each
            // field name may appear once in the list.
            var typeMap = fieldToEnumTypeList.ToDictionary(
                p => p.First.FieldName,
                p => p,
                StringComparer.CurrentCultureIgnoreCase
            );

            foreach (var f in this)
            {
                Pair<SqlBuilder.SqlFieldName, Type> pair;
                // Matching ignores case under the current culture, so a sort field "status" still
                // picks up the mapping for "Status".
                if (typeMap.TryGetValue(f.Field, out pair))
                    f.Field = SqlHelper.GenerateFieldForEnumSort(pair.Second, pair.First);
            }
        }

        /// <summary>Updates field names using transformation function.</summary>
        /// <param name="func">The function that transform a name.</param>
        /// <exception cref="ArgumentNullException"><paramref name="func"/> is <c>null</c>.</exception>
        public void UpdateFields(Func<string, string> func)
        {
            if (func == null)
                throw new ArgumentNullException("func");

            foreach (var e in this)
            {
                var newField = func(e.Field);
                // A null result means "no change", so a transformer cannot clear a field name.
                if (newField != null)
                    e.Field = newField;
            }
        }

        /// <summary>Creates new instance.</summary>
        public FieldOrderCollection() { }

        /// <summary>Creates new instance initialized with items.</summary>
        /// <param name="items">Initial collection items.</param>
        public FieldOrderCollection(IEnumerable<FieldOrder> items)
            : base(items)
        { }

        /// <summary>Adds field orders to a field order list.</summary>
        /// <param name="list">A list to add field orders to.</param>
        /// <returns><c>true</c> if there any field order added; otherwise <c>false</c>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="list"/> is <c>null</c>.</exception>
        public bool AddToList(List<FieldOrder> list)
        {
            if (list == null)
                throw new ArgumentNullException("list");

            list.AddRange(this);
            // The result reflects this collection's count, not the target's, so an empty
            // collection returns false even when the list already holds items.
            return Count > 0;
        }
    }
}
