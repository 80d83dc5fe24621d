using System;
using System.Data;
using System.Data.Common;

namespace EvneNo.Data
{
	/// <summary>
	/// 簡易版データアクセスヘルパクラス。
	/// </summary>
	public abstract class SimpleDbHelper : IBaseDb, IDisposable
	{
		/// <summary>
		/// 既定のコマンドタイムアウト時間（単位：秒）を取得する。
		/// </summary>
		public static int DefaultCommandTimeout
		{
			// Read on every access, so a change in the resolved settings applies to helpers
			// created afterwards; with no settings or no timeout value it is 90 seconds.
			get { return DbSettingsProvider.TryResolve()?.Timeout ?? 90; }
		}

		/// <summary>
		/// データベース接続を作成する。
		/// </summary>
		/// <returns>作成したデータベース接続。</returns>
		protected virtual DbConnection CreateConnection()
		{
			// A subclass must override this, because the first read of Connection calls it.
			throw new NotSupportedException();
		}

		/// <summary>
		/// このインスタンスを初期化する。
		/// </summary>
		protected SimpleDbHelper() : this(DefaultCommandTimeout)
		{
		}

		/// <summary>
		/// このインスタンスを初期化する。
		/// </summary>
		/// <param name="commandTimeout">コマンド実行のタイムアウト時間（単位：秒）。</param>
		protected SimpleDbHelper(int commandTimeout)
		{
			CommandTimeout = commandTimeout;
		}

		/// <summary>
		/// SELECT 文を実行し、結果を読み込むリーダを作成する。
		/// </summary>
		/// <remarks>
		/// リーダは最初にデフォルトでは現在の行として null が入っているので、リーダの Read() を呼ぶ必要がある。
		/// また、読み取り終わったら、DataRowReader.Dispose() してリソースを解放する必要がある。
		/// </remarks>
		/// <param name="spName">コマンドのテキスト（暗黙値には入力パラメータの順序が指定を要求）。</param>
		/// <param name="behavior">実行時の動作。</param>
		/// <param name="parameters">入力引数。</param>
		/// <returns>結果を読み込むデータリーダ。</returns>
		public virtual DataRowReader CreateReader(string spName, CommandBehavior behavior,
		                                          params object[] parameters)
		{
			// Only a subclass that overrides this supports stored-procedure readers; the
			// two-argument overload forwards here.
			throw new NotSupportedException();
		}

		/// <summary>
		/// SELECT 文を実行し、結果を読み込むリーダを作成する。
		/// </summary>
		/// <remarks>
		/// リーダは最初にデフォルトでは現在の行として null が入っているので、リーダの Read() を呼ぶ必要がある。
		/// また、読み取り終わったら、DataRowReader.Dispose() してリソースを解放する必要がある。
		/// </remarks>
		/// <param name="spName">コマンドのテキスト（暗黙値には入力パラメータの順序が指定を要求）。</param>
		/// <param name="parameters">入力引数。</param>
		/// <returns>結果を読み込むデータリーダ。</returns>
		public DataRowReader CreateReader(string spName, params object[] parameters)
		{
			return CreateReader(spName, CommandBehavior.Default, parameters);
		}

		/// <summary>
		/// 値を返さない SQL 文を実行する（通常は UPDATE / INSERT / DELETE 用）。
		/// </summary>
		/// <param name="sql">コマンドのテキスト（暗黙値には入力パラメータの順序が指定を要求）。</param>
		/// <returns>影響を受けた行の数。</returns>
		public abstract int ExecuteNonQuery(SqlBuilder.ISqlClause sql);

		/// <summary>
		/// SQL 文を実行し、結果を読み込むリーダを作成する。
		/// </summary>
		/// <remarks>
		/// リーダは最初にデフォルトでは現在の行として null が入っているので、リーダの Read() を呼ぶ必要がある。
		/// また、読み取り終わったら、DataRowReader.Dispose() してリソースを解放する必要がある。
		/// </remarks>
		/// <param name="sql">コマンドのテキスト（暗黙値には入力パラメータの順序が指定を要求）。</param>
		/// <param name="behavior">実行時の動作。</param>
		/// <returns>結果を読み込むデータリーダ。</returns>
		public abstract DataRowReader CreateReader(SqlBuilder.ISqlClause sql, CommandBehavior behavior = CommandBehavior.Default);

		/// <summary>
		/// トランザクションを取得する。
		/// </summary>
		/// <value>トランザクションのインスタンス。トランザクションが開始されていない場合は null。</value>
		public IDbTransaction Transaction
		{
			get; private set;
		}

		/// <summary>
		/// 現在のコネクションを使用するデータベースコマンドを作成する。
		/// </summary>
		/// <remarks>
		/// 生成時は、タイムアウトとトランザクションはこのインスタンスの設定に合わせて生成する。
		/// </remarks>
		/// <returns>生成したデータベースコマンド。</returns>
		public IDbCommand CreateCommand()
		{
			IDbCommand command = Connection.CreateCommand();
			command.CommandTimeout = CommandTimeout;
			// The command takes the transaction current at creation, so a command made before
			// BeginTransaction stays outside it.
			command.Transaction = Transaction;
			return command;
		}

		/// <summary>
		/// 指定した SQL 文と現在のコネクションを使用するデータベースコマンドを作成する。
		/// </summary>
		/// <remarks>
		/// 生成時は、タイムアウトとトランザクションはこのインスタンスの設定に合わせて生成する。
		/// </remarks>
		/// <param name="sql">データベースコマンドに設定する SQL 文。</param>
		/// <returns>生成したデータベースコマンド。</returns>
		public IDbCommand CreateCommand(SqlBuilder.ISqlClause sql)
		{
			if (sql == null)
			{
				throw new ArgumentNullException("sql", "sql is null.");
			}

			IDbCommand command;
			// If setting the text throws, the disposer releases the half-built command; Detach
			// hands ownership to the caller instead.
			using (Disposer<IDbCommand> cmd = new Disposer<IDbCommand>())
			{
				cmd.Object = command = CreateCommand();
				command.CommandType = CommandType.Text;
				command.CommandText = sql.ToString();
				command = cmd.Detach();
			}
			return command;
		}

		/// <summary>
		/// コマンド実行のタイムアウト時間（単位：秒）を取得または設定する。
		/// </summary>
		/// <remarks>
		/// 特に指定しない場合は <see cref="DefaultCommandTimeout" /> の値を使用する。
		/// </remarks>
		/// <value>コマンド実行のタイムアウト時間（単位：秒）。</value>
		public int CommandTimeout
		{
			get; set;
		}

		/// <summary>
		/// 現在のデータベース接続を取得または設定する。
		/// </summary>
		/// <value>現在のデータベース接続。</value>
		public IDbConnection Connection
		{
			get
			{
				if (connection == null)
				{
					// Created lazily, and created again after Dispose, which sets the field back
					// to null.
					return connection = CreateConnection();
				}
				return connection;
			}
			protected set
			{
				connection = value;
			}
		}

		/// <summary>
		/// データベース接続を開始する。
		/// </summary>
		public void OpenConnection()
		{
			// Skips reopening, so BeginTransaction can call this whether or not the caller already
			// opened the connection.
			if (Connection.State == ConnectionState.Open)
			{
				return;
			}
			Connection.Open();
		}

		/// <summary>
		/// データベースのトランザクションを開始する。
		/// </summary>
		/// <param name="level">トランザクションの分離レベル。</param>
		/// <param name="commitOnDispose">インスタンスが Dispose() されたときにコミットするなら true, ロールバックするなら false。</param>
		public void BeginTransaction(IsolationLevel level = IsolationLevel.ReadCommitted, bool commitOnDispose = false)
		{
			// Only one transaction per helper; nesting is refused rather than silently replaced.
			if (Transaction != null)
			{
				throw new ApplicationException("Another transaction is already in progress.");
			}

			OpenConnection();
			Transaction = Connection.BeginTransaction(level);
			// Set again on every begin, so each transaction chooses its own outcome on Dispose.
			CommitOnDispose = commitOnDispose;
		}

		/// <summary>
		/// 現在の進行中のトランザクションをコミットし、トランザクションを完了する。
		/// </summary>
		/// <param name="throwIfNone">トランザクションが無い場合に例外がスローされるなら true、スローされないなら false。</param>
		public void CommitTransaction(bool throwIfNone = true)
		{
			if (Transaction == null)
			{
				if (throwIfNone)
				{
					throw new ApplicationException("There is no transaction in progress.");
				}
			}
			else
			{
				// A transaction whose connection is gone can no longer commit; it is still
				// disposed and cleared, so the helper can start another.
				if (Transaction.Connection != null)
				{
					Transaction.Commit();
				}
				DisposeTransaction();
			}
		}

		/// <summary>
		/// 現在の進行中のトランザクションをロールバックし、トランザクションを完了する。なお、トランザクションが無い場合は何もしない。
		/// </summary>
		public void RollbackTransaction()
		{
			if (Transaction == null)
			{
				// No transaction started.
				return;
			}

			if (Transaction.Connection != null)
			{
				Transaction.Rollback();
			}
			DisposeTransaction();
		}

		/// <summary>
		/// このインスタンスが Dispose() されたときにコミットする場合は true, ロールバックする場合は false。
		/// </summary>
		/// <value>このインスタンスが Dispose() されたときにコミットする場合は true, ロールバックする場合は false。</value>
		public bool CommitOnDispose { get; set; }

		/// <summary>
		/// 現在のトランザクションを終了し、プロパティを初期化する。
		/// </summary>
		void DisposeTransaction()
		{
			if (Transaction != null)
			{
				Transaction.Dispose();
				Transaction = null;
			}
		}

		#region IDisposable メンバ

		/// <summary>
		/// このインスタンスによって使用されているすべてのリソースを解放する。
		/// </summary>
		/// <remarks>
		/// <para>このメソッドは、 <see cref="CommitOnDispose" /> が true で、コミットされていない
		/// トランザクションが存在する場合はコミットし、 <see cref="CommitOnDispose" /> が false
		/// の場合はロールバックする。</para>
		/// <para>アンマネージ リソースは、Finalize() メソッドのオーバーライドの中で解放するようにすること。
		/// 詳細については、<see cref="System.Object.Finalize()" /> を参照のこと。</para>
		/// </remarks>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// このインスタンスによって使用されているすべてのリソースを解放する処理の実装。
		/// </summary>
		/// <param name="disposing">Dispose() なら true, Finalize() なら false。</param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					// A failed commit propagates to the caller, but the finally block still
					// releases the connection.
					if (CommitOnDispose && (Transaction != null))
					{
						CommitTransaction(true);
					}

					try
					{
						// After a successful commit Transaction is null, so this branch never
						// undoes it; rollback errors are swallowed so they cannot hide the
						// original failure.
						if (!CommitOnDispose)
						{
							RollbackTransaction();
						}
					}
					catch
					{}

				}
				finally
				{
					// Uses the field rather than the property, so disposing never creates a
					// connection just to close it.
					if (connection != null)
					{
						connection.Dispose();
						connection = null;
					}
				}
			}
		}

		IDbConnection connection;
		#endregion
	}
}
