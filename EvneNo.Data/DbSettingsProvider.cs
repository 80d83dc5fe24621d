/*
 * Gives database code a command timeout and a batch size through callbacks that run on every
 * property read, so the values can change while the program runs. Instances are created only by
 * RegisterForUnity, which registers one in the shared Unity container as IDbSettingsProvider.
 * TryResolve reads that registration back.
 */
using Unity;
using System;
using System.Diagnostics.CodeAnalysis;

namespace EvneNo.Data
{
	public sealed class DbSettingsProvider : IDbSettingsProvider
	{
		/// <summary>
		/// A default for the timeout callback, in seconds like CommandTimeout; nothing here reads it
		/// (with no provider registered, SimpleDbHelper.DefaultCommandTimeout is 90).
		/// </summary>
		public const Int32 DefaultTimeout = 600;

		public const UInt32 DefaultBatchSize = 500;

		private readonly Func<Int32> timeoutMethod;
		private readonly Func<UInt32> batchSizeMethod;

		public static void RegisterForUnity(Func<Int32> timeoutMethod, Func<UInt32> batchSizeMethod = null)
		{
			EvneNo.Unity.UnityContainerProvider.Instance.RegisterInstance<IDbSettingsProvider>(new DbSettingsProvider(timeoutMethod, batchSizeMethod));
		}

		public static IDbSettingsProvider TryResolve()
		{
			return EvneNo.Unity.UnityContainerProvider.TryResolve<IDbSettingsProvider>();
		}

		/// <summary>
		/// The timeout callback is required. A missing batch size callback falls back to a constant
		/// 500.
		/// </summary>
		private DbSettingsProvider(Func<Int32> timeoutMethod, Func<UInt32> batchSizeMethod)
		{
			if (timeoutMethod == null)
			{
				throw new ArgumentNullException("timeoutMethod");
			}

			this.timeoutMethod = timeoutMethod;

			if (batchSizeMethod == null)
			{
				this.batchSizeMethod = () => DefaultBatchSize;
			}
			else
			{
				this.batchSizeMethod = batchSizeMethod;
			}
		}

		public Int32 Timeout
		{
			get { return timeoutMethod(); }
		}

		public uint BatchSize
		{
			get { return batchSizeMethod(); }
		}
	}
}
