/*
 * Backs a dialog that lists modules to download, each with a chosen action. OK returns true only
 * when no module's action is "Cancel"; otherwise it shows a message and keeps the dialog open.
 * Cancel returns false.
 */
using BusinessSystemExternalControlsLibrary;
using BusinessSystemExternalControlsLibrary.Implementation;
using CommonControlsLibrary;
using log4net;
using System.Windows;
using System.Windows.Input;

namespace UserManager.ViewModel
{
	/// <summary>
	/// Summary description for ModulesToDownloadViewModel
	/// </summary>
	public class ModulesToDownloadViewModel : ViewModelBase
	{
		/// <summary>
		/// Thread-safe collection of rows, replaced as a whole through ModuleCollection.
		/// </summary>
		private CommonControlsLibrary.ThreadSafeObservableCollection<InstallModule> _ModuleCollection;

		#region public Methods and Properties
		private ICommand _okCommand;
		public ICommand OkCommand
		{
			get
			{
				if (_okCommand == null)
				{
					_okCommand = new DelegateCommand<object>(OnOkCommand);
				}
				return _okCommand;
			}
		}

		private ICommand _cancelCommand;
		public ICommand CancelCommand
		{
			get
			{
				if (_cancelCommand == null)
				{
					_cancelCommand = new DelegateCommand<object>(OnCancelCommand);
				}
				return _cancelCommand;
			}
		}
		
		private void OnCancelCommand(object obj)
		{
			// The parameter must be the dialog Window, because DialogResult is set on it without a
			// null check.
			var currentWindow = obj as Window;
			currentWindow.DialogResult = false;
		}

		private void OnOkCommand(object obj)
		{
			var currentWindow = obj as Window;

			// Stops at the first row whose action text is exactly "Cancel". An empty collection
			// goes straight to a true result.
			foreach (var module in ModuleCollection)
			{
				if (module.UpdateAction == "Cancel")
				{
					string title = DefaultConfigurationData.GetResourceByName("MiscRes:tbNotAllModulesHasAnAction");
					string message = DefaultConfigurationData.GetResourceByName("MiscRes:tbNotSelectAnActionForAll");
					BusinessSystemExternalControlsLibrary.Controls.CustomMessageBox.Show(title, message, MessageBoxButton.OK, MessageBoxImage.Hand);
					return;
				}
			}

			currentWindow.DialogResult = true;

		}

		/// <summary>
		/// Replacing the collection raises ModuleCollection so the view rebinds the list.
		/// </summary>
		public ThreadSafeObservableCollection<InstallModule> ModuleCollection
		{
			get
			{
				return _ModuleCollection;
			}
			set
			{
				_ModuleCollection = value;
				OnPropertyChanged("ModuleCollection");
			}
		}
		#endregion public Methods and properties

	}
}
