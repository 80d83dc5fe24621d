namespace EvneNo.Data
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>Represents page data.</summary>
    /// <typeparam name="T">Data type.</typeparam>
    [DataContract(Namespace = Namespaces.DataContract)]
    public class PagedDataResult<T>
    {
        /// <summary>Creates new instance.</summary>
        public PagedDataResult()
        {
            Data = new List<T>();
        }

        /// <summary>Creates new instance.</summary>
        /// <param name="data">A list that has only delivered data. The <see cref="Total"/> property
        /// is implicitly set to the same value as <see cref="List{T}.Count">List&lt;T&gt;.Count</see>.</param>
        /// <exception cref="ArgumentNullException"><paramref name="data"/> is <c>null</c>.</exception>
        public PagedDataResult(List<T> data)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            Data = data;
            // Total equals the list count here, meaning all data is delivered as one page.
            Total = data.Count;
        }

        /// <summary>Creates new instance.</summary>
        /// <param name="data">A list that represents data page.</param>
        /// <param name="total">Total number of elements (not only in this page).</param>
        public PagedDataResult(List<T> data, int total)
        {
            // No null check is made here, unlike the other constructors, so Data may be null.
            Data = data;
            Total = total;
        }

        /// <summary>Creates new instance.</summary>
        /// <param name="data"><see cref="PagedDataResult{T}"/></param>
        public PagedDataResult(PagedDataResult<T> data)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            // The same list instance is shared, not copied, so changes to one result's list show
            // in the other.
            Data = data.Data;
            Total = data.Total;
        }

        /// <summary>Gets or sets data list.</summary>
        /// <value>A list that represents current data page.</value>
        [DataMember]
        public List<T> Data { get; set; }

        /// <summary>Gets or sets total number of item (not only in current page).</summary>
        /// <value>The source number of elements.</value>
        [DataMember]
        public int Total { get; set; }
    }
}
