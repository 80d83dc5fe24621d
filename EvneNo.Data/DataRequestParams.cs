/*
 * Carries paging bounds from PagingData plus two field-order collections, Order and Groups, for a
 * paged data request, and is marked for data-contract serialization and TypeScript generation. The
 * constructors that start fresh all call Initialize, so Order and Groups begin as empty
 * collections rather than null. The copy constructor skips Initialize and takes the source's two
 * collections as they are.
 */
using System;
using System.Runtime.Serialization;

namespace EvneNo.Data
{
    /// <summary>
    /// Handles the parameters used in a paged data request.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://www.evneno.com")]
    [GenerateTypeScript("DataClassesAuto", "~\\Core", null, true)]
    public class DataRequestParams : PagingData
    {
        public DataRequestParams()
        {
            this.Initialize();
        }

        public DataRequestParams(int start, int limit)
            : base(start, limit)
        {
            this.Initialize();
        }

        public DataRequestParams(PagingData data)
            : base(data)
        {
            this.Initialize();
        }

        public DataRequestParams(DataRequestParams data) : base(data)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            this.Order = data.Order;
            this.Groups = data.Groups;
        }

        /// <summary>
        /// Gives both collections empty instances. Because the properties use EmitDefaultValue =
        /// false, a collection set to null is left out of serialized output.
        /// </summary>
        private void Initialize()
        {
            this.Order = new FieldOrderCollection();
            this.Groups = new FieldOrderCollection();
        }

        [DataMember(EmitDefaultValue = false)]
        public FieldOrderCollection Order
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public FieldOrderCollection Groups
        {
            get;
            set;
        }
    }
}
