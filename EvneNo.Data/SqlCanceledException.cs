/*
 * A DbException that marks a canceled SQL operation. It is sealed and provides the standard
 * constructors, plus a private one for serialization.
 */
using System;
using System.Data.Common;
using System.Runtime.Serialization;

namespace EvneNo.Data
{
	[global::System.Serializable]
	public sealed class SqlCanceledException : DbException
	{
		public SqlCanceledException()
		{
		}

		public SqlCanceledException(String message)
			: base(message)
		{
		}

		public SqlCanceledException(String message, Exception inner)
			: base(message, inner)
		{
		}

		private SqlCanceledException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
