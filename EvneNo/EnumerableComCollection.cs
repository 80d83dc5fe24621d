/*
 * Wraps a COM collection for enumeration. The constructor fetches one enumerator from it up front,
 * and GetEnumerator hands out that instance. Disposal releases the COM object behind the
 * enumerator before running the base disposal.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace EvneNo
{
    [SuppressMessage(
        "Microsoft.Design",
        "CA1010:CollectionsShouldImplementGenericInterface",
        Justification = "Not needed here.")]
    public class EnumerableComCollection : DisposableCom, IEnumerable
    {
        private IEnumerator enumerator;

        public EnumerableComCollection(IEnumerable com)
            : this(com, true)
        {
        }

        /// <summary>
        /// With releaseCom false the base receives null instead of the collection.
        /// </summary>
        public EnumerableComCollection(IEnumerable com, bool releaseCom)
            : base(releaseCom ? com : null)
        {
            if (com == null)
            {
                throw new ArgumentNullException("com");
            }

            enumerator = com.GetEnumerator();
        }

        /// <summary>
        /// Every call returns the same enumerator object created in the constructor, and null after
        /// disposal.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return enumerator;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (enumerator != null)
                {
                    try
                    {
                        // Only an enumerator that is an ICustomAdapter has an underlying object to
                        // release; any other is just dropped.
                        var adapter = enumerator as ICustomAdapter;
                        if (adapter != null)
                        {
                            Marshal.ReleaseComObject(adapter.GetUnderlyingObject());
                        }
                    }
                    finally
                    {
                        enumerator = null;
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
