/*
 * Settings repository backed by a database. Subclasses supply the readers and the writer for their
 * table layout, and this class runs each one inside a DbScope and a transaction: ReadCommitted for
 * reads, Serializable for saves. It can subscribe to table changes and raise reset events when
 * they arrive. An hourly timer also raises them, as a fallback. A successful save is time-stamped,
 * so that the change notification it causes within 250 ms does not trigger a reset. When
 * configuration is registered, the subscription is rebuilt after a short delay.
 */
using EvneNo.Config;
using EvneNo.Data.SqlBuilder;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Timers;

namespace EvneNo.Data
{
	public abstract class DbSettingsRepository : SettingsRepository
	{
		/// <summary>
		/// The detector is held only in this field. Its constructor ties it to this repository so
		/// that registration can call Reinitialize.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "The detector is used.")]
		private readonly ConfigurationUnityRegistrationDetector detector;
		private SqlDependencyHelper dependencyHelper;
		private Timer timer;
		private readonly Object locker = new Object();
		private readonly Object saveLocker = new Object();
		/// <summary>
		/// lastSaved is read and written only under saveLocker. It is set by a successful save and
		/// cleared by the next change notification.
		/// </summary>
		private DateTime? lastSaved;

		/// <summary>
		/// currentDb may be null. It is handed unchanged to every DbScope this class creates.
		/// </summary>
		private readonly IDb currentDb;

		protected abstract DataRowReader CreateGetSettingValueReader(IDb db, ISettingValue setting);

		protected abstract DataRowReader CreateGetSettingsValuesReader(IDb db, List<ISettingValue> settingsToLoad);

		protected abstract DataRowReader CreateLoadSettingsFromSectionReader(IDb db, SettingsSection section);

		protected abstract void SetSettingValue(IDb db, ISettingValue setting, string passphrase);

		#region Constructors

		protected DbSettingsRepository(IDb db = null)
		{
			currentDb = db;
			detector = new ConfigurationUnityRegistrationDetector(this);
		}

		#endregion

		protected DbScope CreateDbScope()
		{
			return new DbScope(currentDb);
		}

		/// <summary>
		/// Returns true with the first column of the first row. Returns false with a null value
		/// when no row comes back.
		/// </summary>
		public override Boolean GetSettingValue(ISettingValue setting, out String value)
		{
			if (setting == null)
			{
				throw new ArgumentNullException("setting");
			}

			using (DbScope dbScope = CreateDbScope())
			{
				IDb db = dbScope.Db;

				db.BeginTransaction(IsolationLevel.ReadCommitted);

				try
				{
					bool result;

					using (var reader = CreateGetSettingValueReader(db, setting))
					{
						if (reader.Read())
						{
							value = reader.GetNString(0);
							result = true;
						}
						else
						{
							value = null;
							result = false;
						}
					}

					db.CommitTransaction();

					return result;
				}
				catch
				{
					db.RollbackTransaction();
					throw;
				}
			}
		}

		/// <summary>
		/// The subscription is rebuilt for the same table and fields only while a helper exists.
		/// After a failed subscription the helper is null, so nothing is re-armed here.
		/// </summary>
		private void Reinitialize()
		{
			lock (locker)
			{
				if (dependencyHelper != null)
				{
					InitiateAutoRefresh(dependencyHelper.Table, dependencyHelper.Fields);
				}
			}
		}

		protected void InitiateAutoRefresh(DbTable table, List<String> fields)
		{
			lock (locker)
			{
				DisposeDependencyHelper();

				dependencyHelper = new SqlDependencyHelper();

				// The helper is kept only when Initialize returns true. Exceptions go to
				// HandleException and are not thrown.
				Boolean disposeDependencyHelper = true;

				try
				{
					if (dependencyHelper.Initialize(OnTableChanged, table, fields))
					{
						disposeDependencyHelper = false;
					}
				}
				catch (Exception e)
				{
					HandleException(e);
				}

				if (disposeDependencyHelper)
				{
					DisposeDependencyHelper();
				}

				// The hourly timer is recreated even when the subscription failed, so resets still
				// happen periodically.
				DisposeTimer();

				timer = new Timer();
				// The timer is disabled while the reset runs, so a slow reset never overlaps the
				// next tick. The finally block re-enables it even when the reset throws.
				timer.Elapsed += (sender, e) =>
					{
						((Timer)sender).Enabled = false;

						try
						{
							RaiseResetEvents();
						}
						finally
						{
							((Timer)sender).Enabled = true;
						}
					};

				// one hour
				timer.Interval = 3600000;
				timer.Enabled = true;
			}
		}

		protected override void GetSettingValues(List<ISettingValue> settingsToLoad)
		{
			using (DbScope dbScope = CreateDbScope())
			{
				IDb db = dbScope.Db;

				// ToDictionary throws when two settings share a name.
				Dictionary<String, ISettingValue> dict = settingsToLoad.ToDictionary(k => k.Name);

				db.BeginTransaction(IsolationLevel.ReadCommitted);

				try
				{
					using (var reader = CreateGetSettingsValuesReader(db, settingsToLoad))
					{
						while (reader.Read())
						{
							ISettingValue setting;
							// Rows with unknown names are skipped. A setting that has no row is
							// never initialized by this method.
							if (dict.TryGetValue(reader.GetString(0), out setting))
							{
								setting.InitializeValue(reader.GetNString(1));
							}
						}
					}

					db.CommitTransaction();
				}
				catch
				{
					db.RollbackTransaction();
					throw;
				}
			}
		}

		public override List<NameStringValuePair> LoadSettingsFromSection(SettingsSection section)
		{
			if (section == null)
			{
				throw new ArgumentNullException("section");
			}

			var settingsValues = new List<NameStringValuePair>();

			using (DbScope dbScope = CreateDbScope())
			{
				IDb db = dbScope.Db;

				db.BeginTransaction(IsolationLevel.ReadCommitted);

				try
				{
					// Rows must start with the section name and a dot, ignoring case. For example,
					// "Mail.Host" in section "Mail" yields "Host". Any other row throws and rolls
					// back the whole load.
					var prefix = section.Name + ".";

					using (var reader = CreateLoadSettingsFromSectionReader(db, section))
					{
						while (reader.Read())
						{
							var name = reader.GetString(0);

							if (!name.StartsWith(prefix, StringComparison.CurrentCultureIgnoreCase))
							{
								throw new ApplicationException(String.Format("The setting name ({0}) does not start with the section name ({1}).", name, section.Name));
							}

							settingsValues.Add(new NameStringValuePair(name.Substring(prefix.Length), reader.GetNString(1)));
						}
					}

					db.CommitTransaction();
				}
				catch
				{
					db.RollbackTransaction();
					throw;
				}
			}

			return settingsValues;
		}

		protected override void Save(IEnumerable<ISettingValue> settings)
		{
			if (settings == null)
			{
				throw new ArgumentNullException("settings");
			}

			using (DbScope dbScope = CreateDbScope())
			{
				IDb db = dbScope.Db;

				// The repository's passphrase takes precedence over the database's.
				string passphrase = Passphrase ?? db.Passphrase;

				db.BeginTransaction(IsolationLevel.Serializable);

				try
				{
					foreach (ISettingValue setting in settings)
					{
						SetSettingValue(db, setting, passphrase);
					}

					db.CommitTransaction();
				}
				catch
				{
					db.RollbackTransaction();
					throw;
				}
			}
		}

		/// <summary>
		/// Only a save that returns true records the time. That time is what OnTableChanged
		/// compares against.
		/// </summary>
		public override bool? Save(IEnumerable<SettingsSection> sectionsToSave)
		{
			bool? result = base.Save(sectionsToSave);

			if (result == true)
			{
				lock (saveLocker)
				{
					lastSaved = DateTime.Now;
				}
			}

			return result;
		}

		/// <summary>
		/// A notification that arrives less than 250 ms after a successful save is treated as that
		/// save's own echo and ignored. For example, one arriving 200 ms later is dropped. Every
		/// notification clears lastSaved, so only the first one after a save can be ignored.
		/// </summary>
		private void OnTableChanged(SqlNotificationEventArgs e)
		{
			lock (saveLocker)
			{
				if (lastSaved != null)
				{
					if ((DateTime.Now - lastSaved.Value).TotalMilliseconds < 250)
					{
						lastSaved = null;
						return;
					}

					lastSaved = null;
				}
			}

			try
			{
				// A Subscribe notification means the subscription failed. It is reported through
				// HandleException instead of raising resets.
				if (e.Type == SqlNotificationType.Subscribe)
				{
					throw new ApplicationException(String.Format("The notification subscription failed. Info: {0}", e.Info));
				}

				RaiseResetEvents();
			}
			catch (Exception ex)
			{
				HandleException(ex);
			}
		}

		#region Dispose

		private void DisposeDependencyHelper()
		{
			if (dependencyHelper == null)
			{
				return;
			}

			try
			{
				dependencyHelper.Dispose();
			}
			finally
			{
				dependencyHelper = null;
			}
		}

		/// <summary>
		/// The timer is disposed only when disposing is true. The helper is released on both paths,
		/// and the base class always runs last.
		/// </summary>
		protected override void Dispose(Boolean disposing)
		{
			try
			{
				if (disposing)
				{
					DisposeTimer();
				}

				DisposeDependencyHelper();
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		private void DisposeTimer()
		{
			if (timer != null)
			{
				timer.Enabled = false;
				timer.Dispose();
				timer = null;
			}
		}

		#endregion

		#region ConfigurationUnityRegistrationDetector

		/// <summary>
		/// Listens for configuration registration so the repository can rebuild its change
		/// subscription.
		/// </summary>
		private class ConfigurationUnityRegistrationDetector : CommonConfigRegistrationDetector
		{
			private readonly DbSettingsRepository repos;

			public ConfigurationUnityRegistrationDetector(DbSettingsRepository repos)
			{
				this.repos = repos;
			}

			[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "The timer is disposed after the first run.")]
			[SuppressMessage("Microsoft.Mobility", "CA1601:DoNotUseTimersThatPreventPowerStateChanges", Justification = "We let the timer run only once.")]
			protected override void OnRegistration()
			{
				// A one-shot 100 ms timer runs Reinitialize on a timer thread, after the
				// registration call has returned, and disposes itself on its first tick.
				var timer = new Timer { Interval = 100 };
				timer.Elapsed += (sender, e) =>
				{
					timer.Enabled = false;
					timer.Dispose();
					repos.Reinitialize();
				};
				timer.Enabled = true;
			}
		}

		#endregion
	}
}
