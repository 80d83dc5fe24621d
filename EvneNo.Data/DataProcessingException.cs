/*
 * Exception raised when a database step inside a transaction cannot proceed; each constructor
 * forwards its arguments unchanged to the matching BaseException constructor.
 */
using System;
using System.Runtime.Serialization;

namespace EvneNo.Data
{
	/// <summary>
	/// データベース上でのデータの処理において発生する例外。
	/// </summary>
	/// <remarks>
	/// トランザクション完了に至るまでにいくつかの処理(データ追加、削除、更新等々)を逐次実行するが、
	/// 事前チェックの簡略化や最小化、可読性向上のために登場した例外。
	/// 例:　○○に紐づくので削除できない、ＩＤを採番出来ない、など
	/// 
	/// ３層、４層それぞれのDatabase層に対応して散在していた例外たちをこのクラスに統合し、
	/// Data層、Logic層に共通で使用可能な存在になりました。
	/// </remarks>
	[Serializable]
	public class DataProcessingException : BaseException
	{
		public DataProcessingException()
		{
		}

		public DataProcessingException(String message)
			: base(message)
		{
		}

		/// <summary>
		/// Keeps the underlying exception as the inner one, so its cause stays visible.
		/// </summary>
		public DataProcessingException(String message, Exception inner)
			: base(message, inner)
		{
		}

		/// <summary>
		/// Lets the Serializable exception be rebuilt when it is deserialized.
		/// </summary>
		protected DataProcessingException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
