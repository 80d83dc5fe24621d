/*
 * Holds a page request as a start offset and a page size, normalizing any invalid pair to 0/0,
 * which IsPaging treats as no paging.
 */
using System;
using System.Runtime.Serialization;

namespace EvneNo
{
    [Serializable]
    [DataContract(Namespace = "http://www.scanserver.example")]
    [GenerateTypeScript("DataClassesAuto", "~\\Core", null, true)]
    public class PagingData
    {
        [DataMember]
        public int Start { get; set; }

        [DataMember]
        public int Limit { get; set; }

        public PagingData()
        {
        }

        public PagingData(int start, int limit)
        {
            SetPagingParams(start, limit);
        }

        public PagingData(PagingData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            SetPagingParams(data);
        }

        public bool IsPaging => Start >= 0 && Limit > 0;

        /// <summary>
        /// True when paging applies and the result is not a single complete first page. With Start
        /// 0 and Limit 20, 20 results give true and 19 give false; any Start above 0 gives true.
        /// </summary>
        public bool IsPagingNeeded(int resultCount)
        {
            return IsPaging && (Start > 0 || resultCount >= Limit);
        }

        /// <summary>
        /// Start 40 with Limit 20 gives page 2; with no limit, the index is 0.
        /// </summary>
        public int PageIndex => Limit > 0 ? Start / Limit : 0;

        public void SetPagingParams()
        {
            Start = 0;
            Limit = 0;
        }

        public void SetPagingParams(int start, int limit)
        {
            if (start < 0 || limit <= 0)
            {
                SetPagingParams();
            }
            else
            {
                Start = start;
                Limit = limit;
            }
        }

        /// <summary>
        /// Converts a page number to an offset: index 3 with size 10 gives Start 30 and Limit 10.
        /// </summary>
        public void SetPagingParamsByIndex(int index, int size)
        {
            if (index < 0 || size <= 0)
            {
                SetPagingParams();
            }
            else
            {
                Start = index * size;
                Limit = size;
            }
        }

        public void SetPagingParams(PagingData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            SetPagingParams(data.Start, data.Limit);
        }
    }
}
