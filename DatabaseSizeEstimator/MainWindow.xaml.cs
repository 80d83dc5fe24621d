/*
 * Main window that is its own binding context, owning an Estimator and the current SimulationData.
 * XML save and load go through StoredData, which pairs the estimator's tables with the simulation
 * data. Populating from a chosen config file runs Estimator.PopulateFromDb on a BackgroundWorker
 * and passes this window as its IThreadedProcessor. The locker object guards currentWorker between
 * closing and completion, while IsBusy and CanClose track the running work.
 */
using EvneNo;
using EvneNo.Controls;
using EvneNo.Data;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Markup;

namespace DatabaseSizeEstimator
{
	//<summary>
	// Interaction logic for MainWindow.xaml
	//</summary>
	[SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "It exists for the whole life of the application.")]
	public partial class MainWindow : Window, INotifyPropertyChangedExt, IThreadedProcessor
	{
		public MainWindow()
		{
			// Makes bindings format numbers and dates with the user's current culture instead of
			// WPF's en-US default.
			FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
			    new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

			WpfHelper.InitializeApplication(this);

			Estimator = new Estimator();
			// ShowMonthlySizes is computed from this collection, so its changes are announced by
			// hand.
			Estimator.MonthlySizes.CollectionChanged += (sender, e) => RaisePropertyChanged("ShowMonthlySizes");
			Data = new SimulationData();

			InitializeComponent();

			Initialize();
		}

		void INotifyPropertyChangedExt.RaisePropertyChanged(string propertyName)
		{
			RaisePropertyChanged(propertyName);
		}

		protected void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged.Call(this, new PropertyChangedEventArgs(propertyName));
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Loads the Default.xml beside the executable when it exists, which also runs a first
		/// simulation; DataContext is set last so bindings first see the loaded data.
		/// </summary>
		void Initialize()
		{
			DbHelper.RegisterForUnity();

			Estimator.Load();

			var defaultPath = System.IO.Path.Combine(ResourcesHelper.ExecutionPath, "Default.xml");
			if (System.IO.File.Exists(defaultPath))
				Load(defaultPath);

			DataContext = this;
		}

		public Estimator Estimator { get; }

		public SimulationData Data { get; private set; }

		#region View events

		/// <summary>
		/// Settings are saved on every close attempt. While a cancellable populate runs, the window
		/// stays open: it requests cancellation and clears CanClose, which IsBusy sets back once
		/// the worker completes.
		/// </summary>
		void OnClose(object sender, RoutedEventArgs e)
		{
			Properties.Settings.Default.Save();

			// Last chance to close the thread.
			if (currentWorker != null)
			{
				lock (locker)
				{
					// Thread could have completed, so check again inside the lock
					if (currentWorker != null && currentWorker.WorkerSupportsCancellation)
					{
						CanClose = false;
						currentWorker.CancelAsync();
						return;
					}
				}
			}

			Close();
		}

		public bool EstimatesInCharacters
		{
			get => Properties.Settings.Default.EstimatesInCharacters;
			set => this.ChangeProperty(Properties.Settings.Default, () => Properties.Settings.Default.EstimatesInCharacters, value);
		}

		void OnSimulate(object sender, RoutedEventArgs e)
		{
			Simulate();
		}

		void Simulate()
		{
			Estimator.Calculate(Data);
		}

		void OnSave(object sender, RoutedEventArgs e)
		{
			using (var dialog = new CommonSaveFileDialog())
			{
				dialog.DefaultFileName = "DatabaseSizeEstimatorData";
				dialog.DefaultExtension = CommonFileDialogFilters.XmlFiles.Extensions.First();
				dialog.Title = "Select the file to save setup data into";
				dialog.Filters.Add(CommonFileDialogFilters.XmlFiles);
				dialog.Filters.Add(CommonFileDialogFilters.AllFiles);

				if (dialog.ShowDialog(this) == CommonFileDialogResult.Ok)
				{
					var data = new StoredData(Estimator.Tables, Data);
					data.Save(dialog.FileName);
				}
			}
		}

		void OnLoad(object sender, RoutedEventArgs e)
		{
			using (var dialog = new CommonOpenFileDialog())
			{
				dialog.RestoreDirectory = true;
				dialog.Multiselect = false;
				dialog.EnsureFileExists = true;
				dialog.EnsurePathExists = true;
				dialog.Filters.Add(CommonFileDialogFilters.XmlFiles);
				dialog.Filters.Add(CommonFileDialogFilters.AllFiles);
				if (dialog.ShowDialog(this) == CommonFileDialogResult.Ok)
					Load(dialog.FileName);
			}
		}

		/// <summary>
		/// Data is swapped and announced first, then the stored tables are restored into the
		/// estimator and stale monthly sizes are cleared, so the estimate is recalculated from the
		/// new data only.
		/// </summary>
		void Load(string path)
		{
			var data = StoredData.Load(path);

			Data = data.SimulationData;
			RaisePropertyChanged("Data");

			data.Restore(Estimator.Tables);
			Estimator.MonthlySizes.ClearExt();

			Simulate();
		}

		#endregion

		#region IsBusy
		public bool IsBusy
		{
			get { return isBusy; }
			set
			{
				// CanClose is reset only when the value actually changes to false, undoing the
				// block that OnClose sets once the work ends.
				if (this.ChangeProperty("IsBusy", ref isBusy, value) && !isBusy)
					CanClose = true;
			}
		}
		bool isBusy;

		public bool CanClose
		{
			get { return canClose; }
			set { this.ChangeProperty("CanClose", ref canClose, value); }
		}
		bool canClose = true;
		#endregion

		/// <summary>The object to lock for the thread processing the operation.</summary>
		readonly object locker = new object();

		/// <summary>
		/// Null when no populate is running; set in OnPopulate, cleared under locker on completion,
		/// and read from the worker thread through IsStop.
		/// </summary>
		BackgroundWorker currentWorker;

		void OnPopulate(object sender, RoutedEventArgs e)
		{
			using (var dialog = new CommonOpenFileDialog())
			{
				dialog.RestoreDirectory = true;
				dialog.Multiselect = false;
				dialog.EnsureFileExists = true;
				dialog.EnsurePathExists = true;
				dialog.Title = "Select a Common.config file";
				dialog.Filters.Add(new CommonFileDialogFilter("Config Files", "*.config"));
				dialog.Filters.Add(CommonFileDialogFilters.AllFiles);
				if (dialog.ShowDialog(this) != CommonFileDialogResult.Ok)
					return;

				EstimatesInCharacters = false;

				IsBusy = true;
				currentWorker = new BackgroundWorker();
				lock (locker)
				{
					currentWorker.WorkerSupportsCancellation = true;
					currentWorker.DoWork += PopulateAsync;
					currentWorker.RunWorkerCompleted += OnPopulateCompleted;
					currentWorker.RunWorkerAsync(dialog.FileName);
				}
			}
		}

		/// <summary>
		/// Runs on the worker thread. Exceptions are stored in Result so the completion handler can
		/// rethrow them on the UI thread, where unhandled-exception handling shows them.
		/// </summary>
		void PopulateAsync(object sender, DoWorkEventArgs e)
		{
			try
			{
				Estimator.PopulateFromDb((string)e.Argument, Data, this);
			}
			catch (Exception ex)
			{
				e.Result = ex;
			}
		}

		void OnPopulateCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Cleared under the lock so OnClose never cancels a worker that has already been
			// disposed.
			lock (locker)
			{
				currentWorker.Dispose();
				currentWorker = null;
			}

			IsBusy = false;

			var ex = e.Result as Exception;
			if (ex != null && !(ex is System.Threading.ThreadAbortException))
				throw ex;
		}

		public bool ShowMonthlySizes => Estimator.MonthlySizes.Count > 0;

		/// <summary>
		/// Given to PopulateFromDb through this window; it is true once OnClose has requested
		/// cancellation and false when no worker exists.
		/// </summary>
		bool IThreadedProcessor.IsStop => currentWorker?.CancellationPending ?? false;
	}
}
