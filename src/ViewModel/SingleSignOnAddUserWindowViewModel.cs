/*
 * Gathers details for a new user linked to a single sign-on provider key and creates that user
 * through ValidateLogin. Each field setter records whether its field is non-empty and recomputes
 * IsOkEnabled, so OK is enabled only when all five fields hold text. On OK the handler checks
 * password match and strength, rejects a user name or initials held by an active user, and offers
 * to reactivate an inactive user. It then sends the user with a hashed password; on success it
 * exposes the created user through User and closes the dialog with true.
 */
using BusinessSystemExternalControlsLibrary;
using PRIVEVEX.Noah.CommonUtil;
using NoahSystemCS_SharedLib;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace UserManager.ViewModel
{
	/// <summary>
	/// Summary description for SingleSignOnAddUserWindowViewModel
	/// </summary>
	public class SingleSignOnAddUserWindowViewModel : ViewModelBase
	{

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

		private ICommand _cancelButtonCommand;
		public ICommand CancelCommand
		{
			get
			{
				if (_cancelButtonCommand == null)
				{
					_cancelButtonCommand = new DelegateCommand<object>(OnCancelCommand);
				}
				return _cancelButtonCommand;
			}
		}

		private bool _isOkEnabled = false;

		private string _caption;

		public string Caption
		{
			get
			{
				return _caption;
			}
			set
			{
				if (_caption != value)
				{
					_caption = value;
					OnPropertyChanged("Caption");
				}
			}
		}

		private string _userName;
		public string UserName
		{
			get
			{
				return _userName;
			}
			set
			{
				if (_userName != value)
				{
					_userName = value;
					OnPropertyChanged("UserName");
				}

				// The flag and the OK state are recomputed on every set, even when the value is
				// unchanged.
				_userNameOk = _userName != null && _userName != "";
				EnableOkButton();
			}
		}

		private string _userFullName;
		private string _userInitials;
		private string _userPassword;
		private string _userConfirmPassword;

		private List<User> Users;
		private List<User> InactiveUsers;
		private UserManager _userManager;

		/// <summary>
		/// Prefixes the resource group, so "txtUserNameInUse" is looked up as
		/// "UserAdministrationRes:txtUserNameInUse".
		/// </summary>
		private string LoadText(string TextName)
		{
			return Text.Get("UserAdministrationRes:" + TextName);
		}

		public string UserPassword
		{
			get
			{
				return _userPassword;
			}
			set
			{
				if (_userPassword != value)
				{
					_userPassword = value;
					OnPropertyChanged("UserPassword");
				}
				_userPasswordOk = _userPassword != null && _userPassword != "";
				EnableOkButton();
			}
		}

		public string UserFullName
		{
			get
			{
				return _userFullName;
			}
			set
			{
				if (_userFullName != value)
				{
					_userFullName = value;
					OnPropertyChanged("UserFullName");
				}
				_userFullNameOk = _userFullName != null && _userFullName != "";
				EnableOkButton();
			}
		}

		public string UserInitials
		{
			get
			{
				return _userInitials;
			}
			set
			{
				if (_userInitials != value)
				{
					_userInitials = value;
					OnPropertyChanged("UserInitials");
				}
				_userInitialsOk = _userInitials != null && _userInitials != "";
				EnableOkButton();
			}
		}

		public string UserConfirmPassword
		{
			get
			{
				return _userConfirmPassword;
			}
			set
			{
				if (_userConfirmPassword != value)
				{
					_userConfirmPassword = value;
					OnPropertyChanged("UserConfirmPassword");
				}
				_userConfirmPasswordOk = _userConfirmPassword != null && _userConfirmPassword != "";
				EnableOkButton();
			}
		}
		
		/// <summary>
		/// Set only after a successful create, just before the dialog result becomes true. Callers
		/// read it after the dialog returns.
		/// </summary>
		public User User { get; private set; }

		/// <summary>
		/// Field initializers run before the constructor body, so the caption is loaded before
		/// anything else.
		/// </summary>
		private string MsgCaption = Text.Get("UserAdministrationRes:tbNoah4");
		
		/// <summary>
		/// Takes a one-time snapshot of the user list split by UserActive; later changes elsewhere
		/// are not seen. Only the first provider key is used, and an empty array makes First()
		/// throw.
		/// </summary>
		public SingleSignOnAddUserWindowViewModel(UserManager um, LoginProvider loginProvider, 
			string[] providerKeys, RoleID providerType)
		{
			_userManager = um;

			Users = new List<User>();
			InactiveUsers = new List<User>();
			foreach (User user in um.GetUserList())
			{
				if(user.UserActive)
					Users.Add(user);
				else
					InactiveUsers.Add(user);
			}
			_loginProvider = loginProvider;
			_providerKey = providerKeys.First();
			_providerType = providerType;

			Caption = Text.Get("UserAdministrationRes:tbNewUser");
		}

		public bool IsOkEnabled
		{
			get
			{
				return _isOkEnabled;
			}
			set
			{
				if (_isOkEnabled != value)
				{
					_isOkEnabled = value;
					OnPropertyChanged("IsOkEnabled");
				}
			}
		}

		private void EnableOkButton()
		{
			// Example: with four fields filled and UserConfirmPassword still empty, IsOkEnabled
			// stays false.
			IsOkEnabled = _userNameOk && _userFullNameOk && _userInitialsOk && _userPasswordOk && _userConfirmPasswordOk;
		}

		private bool _userNameOk = false;
		private bool _userFullNameOk = false;
		private bool _userInitialsOk = false;
		private bool _userPasswordOk = false;
		private bool _userConfirmPasswordOk = false;

		private LoginProvider _loginProvider;
		private string _providerKey;
		private RoleID _providerType;

		/// <summary>
		/// Each refusal shows a message box and returns with the dialog still open. Exceptions are
		/// caught and shown, not rethrown.
		/// </summary>
		private void OnOkCommand(object obj)
		{
			try
			{
				bool reActivate = false;
				User FoundUser = null;
				
				Window currentWindow = obj as Window;

				// check that passwords match
				if(_userPassword != _userConfirmPassword)
				{					
					MessageBox.Show(LoadText("txtPasswordNotMatch"), MsgCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
					return;
				}

                // Check that password is strong enough (Always check, can be turned off with attribute ForceStrongPassword).
                LoginSystemInf loginSystemInf = _userManager.GetLoginSystemInf();
                // IsPasswordStrong comes last, so it is called only when the other four conditions
                // already require a strong password.
                if(loginSystemInf.ForceStrongPassword 
					&& !loginSystemInf.UseActiveDirectory
					&& !loginSystemInf.UseOpenID
					&& loginSystemInf.LoginSystemEnabled
					&& !_userManager.IsPasswordStrong(_userPassword))
                {
	                MessageBox.Show(LoadText("txtForceStrongPasswordMessage"), MsgCaption, MessageBoxButton.OK,
		                MessageBoxImage.Hand);
	                return;
				}

				// check that user name and initials are not in use
				if(Users != null)
				{
					// Among active users, user names are compared case-insensitively with the
					// invariant culture ("Anna" matches "anna"), while initials must match
					// exactly.
					string uName = _userName.ToLower(CultureInfo.InvariantCulture);
					if((FoundUser = Users.Find(uu => uu.UserName.ToLower(CultureInfo.InvariantCulture) == uName)) != null)
					{
						MessageBox.Show(LoadText("txtUserNameInUse"), MsgCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
						return;
					}

					if((FoundUser = Users.Find(uu => uu.Initials == _userInitials)) != null)
					{
						MessageBox.Show(LoadText("txtDuplicatesInitials"), MsgCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
						return;
					}
				}

				if(InactiveUsers != null)
				{
					// Among inactive users, the user name match is exact and case-sensitive and is
					// tried before initials. Answering Yes to either prompt reactivates that user.
					if((FoundUser = InactiveUsers.Find(uu => uu.UserName == _userName)) != null)
					{
						if(MessageBox.Show(string.Format(LoadText("txtUserNameInactive"), _userName), MsgCaption, MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.No)
						{
							return;
						}
						reActivate = true;
					}
					else if((FoundUser = InactiveUsers.Find(uu => uu.Initials == _userInitials)) != null)
					{
						if(MessageBox.Show(string.Format(LoadText("txtUserInitialsInactive"), _userInitials), MsgCaption, MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.No)
						{
							return;
						}
						reActivate = true;
					}
				}

				User newUser = new User();
				DateTime now = DateTime.Now;

				if(reActivate)
				{
					// A reactivated user keeps its Id and CreateDate. LastChangedPswd is kept only
					// when the stored Password equals the entered text; otherwise it is reset to
					// now.
					newUser.Id = FoundUser.Id;
					newUser.CreateDate = FoundUser.CreateDate;

					if(FoundUser.Password != _userPassword)
					{
						newUser.LastChangedPswd = now;
					}
					else
					{
						newUser.LastChangedPswd = FoundUser.LastChangedPswd;
					}
				}
				else
				{
					newUser.CreateDate = now;
					newUser.LastChangedPswd = now;
				}

				newUser.Name = _userFullName;
				newUser.UserName = _userName;
				newUser.Initials = _userInitials;

				if(_userPassword != null)
				{
					// The User carries a client hash of the password, while valLogin.Password
					// below receives the entered text.
					newUser.Password = PasswordHash.CreateClientHash(_userPassword);
				}
				else
				{
					newUser.Password = _userPassword;
				}
				
				newUser.UserActive = true;

				// setup recipe to create the social media user for the login provider
				ValidateLogin valLogin = new ValidateLogin();
				newUser.Role = new UserRole();	// HACK TO RECIEVE DEFAULT ROLE
				valLogin.user = _userManager.ToNoah4User(newUser);
				
				Noah4ManageSingleSignOnID sso = new Noah4ManageSingleSignOnID();
				sso.DeleteID = false;
				sso.ProviderKeys = new string[]{_providerKey};
				sso.LoginProvider = _loginProvider;
				valLogin.manageSingleSignOnID = sso;

				valLogin.providerType = _providerType;
				// Sends the entered text in valLogin.Password; newUser.Password holds only the
				// client hash set earlier.
				valLogin.Password = _userPassword;
				
				int newUserId = 0;
				// A feedback value of 0 means success; any other value shows the generic error and
				// keeps the dialog open.
				int feedback = _userManager.noah.ValidateLogin("", valLogin, out newUserId);
				if(feedback != 0)
				{
					MessageBox.Show(LoadText("naException"), MsgCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
					return;
				}
				
				// correct the user ID
				newUser.Id = newUserId;

				User = newUser;
				currentWindow.DialogResult = true;
			}
			catch(Exception exc)
			{
				// Shows the full exception text after the localized error prefix.
				MessageBox.Show(
					Text.Get("UserAdministrationRes:naException") + ": " + exc.ToString());
			}
		}

		private void OnCancelCommand(object obj)
		{
			Window currentWindow = obj as Window;
			// The parameter must be the dialog Window; DialogResult false reports a cancel.
			currentWindow.DialogResult = false;
		}

		#endregion public Methods and properties
	}
}
