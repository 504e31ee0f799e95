/*
 * Backs the notice shown after the login options change. The constructor puts the resource text
 * for Active Directory or OpenID into Text, and OK closes the dialog with true. The three boolean
 * properties only store values and raise change notifications; nothing in this class reads them.
 */
using BusinessSystemExternalControlsLibrary;
using log4net;
using NoahSystemCS_SharedLib;
using System.Windows.Input;
using PRIVEVEX.Noah.CommonUtil;

namespace UserManager.ViewModel
{
	/// <summary>
	/// Summary description for SingleSignOnMapUserWindowViewModel
	/// </summary>
	public class SingleSignOnMapUserWindowViewModel : ViewModelBase
	{
		public SingleSignOnMapUserWindowViewModel(LoginProvider loginProvider)
		{
			// For any other provider, Text stays null.
			switch(loginProvider)
			{
				case LoginProvider.ActiveDirectory:
					// Inside this class the name Text means the property, so the resource helper
					// class has to be written with its full namespace.
					Text = PRIVEVEX.Noah.CommonUtil.Text.Get("MiscRes:txtChangedLoginOptionsAD");
					break;
				case LoginProvider.OpenID:
					Text = PRIVEVEX.Noah.CommonUtil.Text.Get("MiscRes:txtChangedLoginOptionsOpenID");
					break;
			}
		}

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

		private bool _useExistingAccount = false;
		private bool _useNewAccount = false;
		/// <summary>
		/// Starts true while the two choice flags start false; these are the values a bound view
		/// sees first.
		/// </summary>
		private bool _allowUseNewAccount = true;

		public bool UseExistingAccount
		{
			get
			{
				return _useExistingAccount;
			}
			set
			{
				if (_useExistingAccount != value)
				{
					_useExistingAccount = value;
					OnPropertyChanged("UseExistingAccount");
				}

			}
		}

		public bool UseNewAccount
		{
			get
			{
				return _useNewAccount;
			}
			set
			{
				if (_useNewAccount != value)
				{
					_useNewAccount = value;
					OnPropertyChanged("UseNewAccount");
				}

			}
		}

		public bool AllowUseNewAccount
		{
			get
			{
				return _allowUseNewAccount;
			}
			set
			{
				if (_allowUseNewAccount != value)
				{
					_allowUseNewAccount = value;
					OnPropertyChanged("AllowUseNewAccount");
				}

			}
		}

		/// <summary>
		/// The setter is private, so the text is fixed once the constructor has run.
		/// </summary>
		public string Text { get; private set; }

		private void OnOkCommand(object obj)
		{
			var currentWindow = obj as System.Windows.Window;
			// The parameter must be the dialog Window. The result is always true, so callers read
			// the user's choice from the boolean properties.
			currentWindow.DialogResult = true;
		}

		#endregion public Methods and properties
	}
}
