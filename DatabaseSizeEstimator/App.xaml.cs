/*
 * Upgrades saved user settings at startup and shows unhandled UI-thread exceptions to the user
 * instead of letting them end the application.
 */
using EvneNo;
using EvneNo.Controls;
using System;
using System.Windows;
using System.Windows.Threading;

namespace DatabaseSizeEstimator
{
	public partial class App : Application
	{
		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);

			SettingsHelper.TryUpgrade(DatabaseSizeEstimator.Properties.Settings.Default);
		}

		void ApplicationDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			if (e.Handled)
				return;

			e.Handled = true;

			// An InformationException shows only its message in a warning box, and any other
			// exception goes to the detailed window.
			var informationException = e.Exception as InformationException;
			if (informationException != null)
			{
				MessageBox.Show(informationException.Message, "Database Size Estimator", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return;
			}
			ExceptionWindow.Show(e.Exception);
		}
	}
}
