/*
 * Backs a demo-license notice. OK sets the dialog result to false, and Register starts the
 * license-upgrade program while the dialog stays open.
 */
using BusinessSystemExternalControlsLibrary;
using BusinessSystemExternalControlsLibrary.Implementation;
using System;
using System.Diagnostics;
using System.Windows.Input;
using Privevex.Noah.BusinessAPI;
using log4net;
using PRIVEVEX.Noah.CommonUtil;

namespace UserManager.ViewModel
{
	/// <summary>
	/// Summary description for DemoLicenseInfoWindowViewModel
	/// </summary>
	public class DemoLicenseInfoWindowViewModel : ViewModelBase
	{
		private string _description;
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

		private ICommand _registerCommand;
		public ICommand RegisterCommand
		{
			get
			{
				if (_registerCommand == null)
				{
					_registerCommand = new DelegateCommand<object>(OnRegisterCommand);
				}
				return _registerCommand;
			}
		}

		/// <summary>
		/// Bound text for the notice; it raises a change notification only when the value differs.
		/// </summary>
		public string Description
		{
			get { return _description; }
			set
			{
				if (_description != value)
				{
					_description = value;
					OnPropertyChanged("Description");
				}
			}
		}

		/// <summary>
		/// The result is false even for OK, so the caller cannot tell OK from closing the dialog
		/// any other way.
		/// </summary>
		private void OnOkCommand(object obj)
		{
			var currentWindow = obj as System.Windows.Window;
			currentWindow.DialogResult = false;
		}

		private void OnRegisterCommand(object obj)
		{
			try
			{
				// Starts the program at the path returned by GetNoahLicenseUpgradePath with the
				// argument "-n". A failure to start it is logged and rethrown out of the command.
				Process.Start(PRIVEVEX.Noah.CommonUtil.Util.GetNoahLicenseUpgradePath(), "-n");
			}
			catch (Exception ex)
			{
				log4net.l.log.ErrorFormat("DemoLicenseInfoWindowViewModel.OnRegisterCommand: Exception caught: {0}", ex);
				throw;
			}
		}

		#endregion public Methods and properties
	}
}
