/*
 * Wraps an IDataReader that a subclass supplies, adding cancellation checks around row and
 * result-set movement and typed column getters keyed by ordinal. Callers advance with Read or
 * NextResult, each of which throws SqlCanceledException if IsCanceled is set before or after the
 * underlying call, then read columns of the current row. Getters come in families: plain ones pass
 * straight to the reader, N-prefixed ones return null for a database null, and GetEString returns
 * an empty string instead. Subclasses supply Reader and may override Cancel, EnsureReader and
 * Dispose(bool).
 */
using System;
using System.Data;

namespace EvneNo.Data
{
    public abstract class DataRowReader : IDisposable
    {
        #region Properties

        /// <summary>
        /// Every movement and getter in this class reads this property again on each call.
        /// </summary>
        public abstract IDataReader Reader { get; }

        #endregion Properties

        #region Methods

        #region Control

        /// <summary>
        /// The base refuses cancellation; an override is expected to set IsCanceled so the next
        /// Read or NextResult throws.
        /// </summary>
        public virtual void Cancel()
        { throw new NotSupportedException(); }

        /// <summary>
        /// Only subclasses can set this; once true, Read and NextResult throw SqlCanceledException.
        /// </summary>
        public bool IsCanceled { get; protected set; }

        /// <summary>
        /// Empty in the base, so calling it does nothing unless a subclass overrides it.
        /// </summary>
        public virtual void EnsureReader()
        { }

        private void CheckIfCancelled()
        {
            if(IsCanceled)
                throw new SqlCanceledException();
        }

        #endregion Control

        #region Read

        public virtual bool Read()
        {
            CheckIfCancelled();

            var result = Reader.Read();

            // Checked again after the call so a cancellation that arrives while the reader is
            // working surfaces as an exception instead of a result.
            CheckIfCancelled();

            return result;
        }

        public virtual bool NextResult()
        {
            CheckIfCancelled();

            var result = Reader.NextResult();

            CheckIfCancelled();

            return result;
        }

        #endregion Read

        #region GetStringXX

        public string GetString(int index)
        { return Reader.GetString(index); }

        /// <summary>
        /// Checks IsDBNull first so a database null yields null instead of reaching
        /// Reader.GetString.
        /// </summary>
        public string GetNString(int index)
        { return !Reader.IsDBNull(index) ? Reader.GetString(index) : null; }

        /// <summary>
        /// Same check as GetNString, but a database null becomes string.Empty.
        /// </summary>
        public string GetEString(int index)
        { return !Reader.IsDBNull(index) ? Reader.GetString(index) : string.Empty; }

        #endregion GetStringXX

        #region GetIntXX

        public int GetInt(int index)
        { return Reader.GetInt32(index); }

        /// <summary>
        /// The cast to int? gives both branches of the conditional a common type that can hold
        /// null.
        /// </summary>
        public int? GetNInt(int index)
        { return !Reader.IsDBNull(index) ? (int?)Reader.GetInt32(index) : null; }

        public short GetShort(int index)
        { return Reader.GetInt16(index); }

        public short? GetNShort(int index)
        { return !Reader.IsDBNull(index) ? (short?)Reader.GetInt16(index) : null; }

        public long GetLong(int index)
        { return Reader.GetInt64(index); }

        public long? GetNLong(int index)
        { return !Reader.IsDBNull(index) ? (long?)Reader.GetInt64(index) : null; }

        #endregion GetIntXX

        #region GetDoubleXX

        public double GetDouble(int index)
        { return Reader.GetDouble(index); }

        public double? GetNDouble(int index)
        { return !Reader.IsDBNull(index) ? (double?)Reader.GetDouble(index) : null; }

        #endregion GetDoubleXX

        #region GetGuid

        public Guid GetGuid(int index)
        { return Reader.GetGuid(index); }

        /// <summary>
        /// The only nullable getter marked virtual, so a subclass can change how a Guid column is
        /// read.
        /// </summary>
        public virtual Guid? GetNGuid(int index)
        { return !Reader.IsDBNull(index) ? (Guid?)Reader.GetGuid(index) : null; }

        #endregion GetGuid

        #region GetBoolXX

        public bool GetBool(int index)
        { return Reader.GetBoolean(index); }

        public bool? GetNBool(int index)
        { return !Reader.IsDBNull(index) ? (bool?)Reader.GetBoolean(index) : null; }

        #endregion GetBoolXX

        #region GetDecimalXX

        public decimal GetDecimal(int index)
        { return Reader.GetDecimal(index); }

        #endregion GetDecimalXX

        #region GetDateTimeXX

        public DateTime GetDateTime(int index)
        { return Reader.GetDateTime(index); }

        /// <summary>
        /// IsNull calls the same Reader.IsDBNull, so this matches the other N-prefixed getters.
        /// </summary>
        public DateTime? GetNDateTime(int index)
        { return !IsNull(index) ? (DateTime?)Reader.GetDateTime(index) : null; }

        #endregion GetDateTimeXX

        #region GetBytes

        public byte GetByte(int index)
        { return Reader.GetByte(index); }

        public byte? GetNByte(int index)
        { return !Reader.IsDBNull(index) ? (byte?)Reader.GetByte(index) : null; }

        public byte[] GetBytes(int index)
        {
            // Passing a null buffer asks the reader for the field's total byte length instead of
            // copying data.
            var length = Reader.GetBytes(index, 0, null, 0, 0);

            // The array size must fit an int, so a field longer than int.MaxValue bytes is
            // rejected.
            if(length > int.MaxValue)
                throw new NotSupportedException("The length of the field is too long.");

            return GetBytes(index, (int)length);
        }

        /// <summary>
        /// Null for a database null; otherwise the whole field is read through GetBytes(int).
        /// </summary>
        public byte[] GetNBytes(int index)
        { return !Reader.IsDBNull(index) ? GetBytes(index) : null; }

        public byte[] GetBytes(int index, int length)
        {
            // The new array starts zeroed, so if the field holds fewer than length bytes the tail
            // stays zero.
            var bytes = new byte[length];
            Reader.GetBytes(index, 0, bytes, 0, length);
            return bytes;
        }

        #endregion GetBytes

        #region GetValueXX

        public object GetValue(int index)
        { return Reader.GetValue(index); }

        /// <summary>
        /// Returns null rather than DBNull.Value for a database null.
        /// </summary>
        public object GetNValue(int index)
        { return !IsNull(index) ? Reader.GetValue(index) : null; }

        #endregion GetValueXX

        #region IsNull

        public bool IsNull(int index)
        { return Reader.IsDBNull(index); }

        #endregion IsNull

        #endregion Methods

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Empty in the base; Dispose calls it with true, so overrides put their cleanup here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        { }

        #endregion IDisposable implementation
    }
}
