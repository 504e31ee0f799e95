/*
 * Runs the dialog that sets a new password for one user, loaded by id when the view model is
 * built. The OK handler first checks the two entries: both filled in, not in the user's password
 * history, equal to each other, and strong enough when the login system requires it. It then saves
 * a copy of the user with the new password through UserManager, adds the password to the history
 * and trims the history to the ten newest entries. Each user's history is one binary-serialized
 * OldPasswordCollection, stored as a single manufacturer setup entry keyed by the user's initials.
 * Every history helper reads that entry again and writes the whole collection back.
 */
using Privevex.Noah.BusinessAPI;
using Privevex.Noah.InternalComponents;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Input;
using UserManager.Views;
using UserManager;
using BusinessSystemExternalControlsLibrary;
using BusinessSystemExternalControlsLibrary.Implementation;

namespace UserManager.ViewModel
{
    /// <summary>
    /// Summary description for ChangePasswordWindowViewModel
    /// </summary>
    public class ChangePasswordWindowViewModel : ViewModelBase
    {
        private Privevex.Noah.BusinessAPI.BusinessAPI _businessAPI;
        private string _newPassword;
        private string _confirmNewPassword;
		private string _message;
		private string _description;

        private UserManager _userManager;

        /// <summary>
        /// Loaded once in the constructor. Its Initials build the history key, and its other fields
        /// are copied into the user that OK saves.
        /// </summary>
        private User _currentUser;

        /// <summary>
        /// Every history read and write uses this manufacturer id, so GetOldPasswordCollection,
        /// AddOldPassword and DeleteOldPassword all address the same record.
        /// </summary>
        private const int ManufacturerId = 1;

        /// <summary>
        /// Passed to DeleteOldestPasswords after each change, so the history keeps at most ten
        /// entries, counting the password just set.
        /// </summary>
        private const int NumberOfPasswordsToSave = 10;

		#region public Methods and Properties

        private ICommand _okCommand;
		/// <summary>
		/// Built on the first read and cached, so bindings keep getting the same instance. The
		/// handler treats the command parameter as the dialog Window.
		/// </summary>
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


		/// <summary>
		/// Raises a change notification only when the text really changes. OK reads this property
		/// directly when it runs.
		/// </summary>
		public string NewPassword
		{
			get { return _newPassword; }
			set
			{
				if (_newPassword != value)
				{
					_newPassword = value;
					OnPropertyChanged("NewPassword");
				}
			}
		}

		public string ConfirmNewPassword
		{
			get { return _confirmNewPassword; }
			set
			{
				if (_confirmNewPassword != value)
				{
					_confirmNewPassword = value;
					OnPropertyChanged("ConfirmNewPassword");
				}
			}
		}

		public string Message
		{
			get { return _message; }
			set
			{
				if (_message != value)
				{
					_message = value;
					OnPropertyChanged("Message");
				}
			}
		}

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

		#endregion public Methods and properties

		/// <summary>
		/// Any exception from creating the UserManager or loading the user is logged at debug level
		/// and rethrown, so construction fails rather than leaving _currentUser unset.
		/// </summary>
		public ChangePasswordWindowViewModel(Privevex.Noah.BusinessAPI.BusinessAPI businessApi, int userID)
        {
            try
            {
                _businessAPI = businessApi;

                _userManager = new UserManager(_businessAPI, log4net.l.log);

                _currentUser = _userManager.GetUser(userID);

            }
            catch (Exception ex)
            {
                log4net.l.log.Debug("UserManager.ViewModel.ChangePasswordWindowViewModel.ctor()" + ex);
                throw;
            }
        }

        /// <summary>
        /// Each failed check sets Message and returns, which leaves the dialog open. The history
        /// check runs before the match check, so a reused password is reported as reuse even when
        /// the confirmation differs.
        /// </summary>
        private void OnOkCommand(object obj)
        {
            try
            {
                Window currentWindow = obj as Window;

                // Null and empty are treated alike for both fields.
                if (string.IsNullOrEmpty(NewPassword) || string.IsNullOrEmpty(ConfirmNewPassword))
                {
                    Message = BusinessSystemExternalControlsLibrary.Implementation.DefaultConfigurationData.GetResourceByName("UserAdministrationRes:txtBlankFields");
                    return;
                }

                // Check for comparation with old passwords 
                if (GetOldPasswordCollection().OldPasswords.Any(x => x.Password == NewPassword))
                {
	                // Reached when the decrypted Password of any stored entry equals NewPassword
	                // exactly (ordinal, case-sensitive). A user with no stored history never gets
	                // here.
	                Message = "Previously used passwords cannot be reused.";
	                Message = BusinessSystemExternalControlsLibrary.Implementation.DefaultConfigurationData.GetResourceByName("UserAdministrationRes:txtPreviouslyUsedPasswordsCannotBeReused");
	                return;
                }

                if (NewPassword != ConfirmNewPassword)
                {
                    Message = BusinessSystemExternalControlsLibrary.Implementation.DefaultConfigurationData.GetResourceByName("UserAdministrationRes:txtPasswordNotMatch");
                    return;
                }

                // Check that password is strong enough (Always check, can be turned off with attribute ForceStrongPassword).
                LoginSystemInf loginSystemInf = _userManager.GetLoginSystemInf();
                // A weak password is refused only when ForceStrongPassword is set, the login
                // system is enabled and neither Active Directory nor OpenID is in use. For
                // example, with ForceStrongPassword and UseActiveDirectory both true, a weak
                // password is accepted. IsPasswordStrong is evaluated whenever ForceStrongPassword
                // is true.
                if (loginSystemInf.ForceStrongPassword
                    && !_userManager.IsPasswordStrong(NewPassword)
                    && !loginSystemInf.UseActiveDirectory
                    && !loginSystemInf.UseOpenID 
                    && loginSystemInf.LoginSystemEnabled)
                {
                    Message = BusinessSystemExternalControlsLibrary.Implementation.DefaultConfigurationData.GetResourceByName("UserAdministrationRes:txtForceStrongPasswordMessage");
                    return;
                }

                // A fresh User is built from the loaded one, so _currentUser keeps its old
                // Password. LastChangedPswd uses local time, while history timestamps use UTC.
                User currentUser = new User();
                currentUser.Id = _currentUser.Id;
                currentUser.Name = _currentUser.Name;
                currentUser.UserName = _currentUser.UserName;
                currentUser.Initials = _currentUser.Initials;
                currentUser.Password = NewPassword;
                currentUser.UserActive = _currentUser.UserActive;
                currentUser.LastChangedPswd = DateTime.Now;
                currentUser.CreateDate = _currentUser.CreateDate;
                currentUser.Role = _currentUser.Role;
                currentUser.UserGUID = _currentUser.UserGUID;

                // The user is saved before the history is updated. If a history write then throws,
                // the new password is already stored; the exception is logged and rethrown, and
                // the window stays open.
                _userManager.PutUser(currentUser); 
                
                // Add comes before trim: with ten stored entries, the add makes eleven and the
                // trim removes the one with the earliest timestamp.
                AddOldPassword(NewPassword);
                DeleteOldestPasswords(NumberOfPasswordsToSave);

                if (log4net.l.log.IsInfoEnabled)
                {
                    log4net.l.log.InfoFormat("ChangePasswordWindowViewModel.OnOkCommand: " + currentUser.Initials);
                }
                // The HIPAA activity entry is written only when the business API reports that
                // logging is on.
                if (_businessAPI.HIPAALogEnabled)
                {
                    _businessAPI.HIPAALogUserActivity(HIPAUserActivityInf.changePassword, currentUser.UserName + ": changed password");

                }

                // Close window
                if (currentWindow != null)
                {
                    // Setting DialogResult to true hands the success result to the code that
                    // opened the dialog.
                    currentWindow.DialogResult = true;
                    currentWindow.Close();
                }
            }
            catch (Exception ex)
            {
                log4net.l.log.ErrorFormat("UserManager.ViewModel.ChangePasswordWindowViewModel.OnOkCommand() " + ex);
                throw;
            }
        }

        /// <summary>
        /// Returns an empty collection when the API returns null or no entry. If several entries
        /// come back, the last one read wins. Deserialization errors are logged and rethrown.
        /// </summary>
        OldPasswordCollection GetOldPasswordCollection()
        {
            try
            {
                OldPasswordCollection collection = new OldPasswordCollection();
                // The key is derived from the user's Initials, so the history is tied to those
                // initials and not to the user id.
                var key = Util.MakeManufacturerSetupKey(ManufacturerDataType.ManufacturerSetupKeyForUserManagerOldPassword, ComponentName.UserManagerName, _currentUser.Initials);
                var manufSetups = (_businessAPI.GetManufacturerSetup(ManufacturerId, new[] { key }) ?? new ManufacturerSetup[0]);
                foreach (var setup in manufSetups)
                {
                    // Sure there is only one.
                    collection = OldPasswordCollection.FromBlob(setup.Data);
                }

                return collection;
            }
            catch (Exception ex)
            {
                log4net.l.log.ErrorFormat("ChangePasswordWindowViewModel::GetOldPasswordCollection: {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// Reads the current collection, appends the entry and writes the whole blob back under the
        /// same key. The UTC Timestamp set here is what DeleteOldPassword later uses to find the
        /// entry.
        /// </summary>
        void AddOldPassword(string password)
        {
            try
            {
                // Create new old password
                var oldpassword = new OldPassword()
                {
                    Password = password,
                    Timestamp = DateTime.UtcNow,
                };

                OldPasswordCollection collection = GetOldPasswordCollection();
                collection.OldPasswords.Add(oldpassword);

                var key = Util.MakeManufacturerSetupKey(ManufacturerDataType.ManufacturerSetupKeyForUserManagerOldPassword, ComponentName.UserManagerName, _currentUser.Initials);

                ManufacturerSetup[] setups = { new ManufacturerSetup(ManufacturerId, key, collection.ToBlob()) };
                _businessAPI.PutManufacturerSetup(setups);
            }
            catch (Exception ex)
            {
                log4net.l.log.ErrorFormat("ChangePasswordWindowViewModel::AddOldPassword: {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// Removes only the first entry whose Timestamp matches exactly. When nothing matches,
        /// nothing is written.
        /// </summary>
        void DeleteOldPassword(DateTime timestamp)
        {
            try
            {
                OldPasswordCollection collection = GetOldPasswordCollection();
                OldPassword oldPassword = collection.OldPasswords.FirstOrDefault(x => x.Timestamp == timestamp);
                if (oldPassword != null)
                {
                    collection.OldPasswords.Remove(oldPassword);

                    var key = Util.MakeManufacturerSetupKey(ManufacturerDataType.ManufacturerSetupKeyForUserManagerOldPassword, ComponentName.UserManagerName, _currentUser.Initials);

                    ManufacturerSetup[] setups = { new ManufacturerSetup(ManufacturerId, key, collection.ToBlob()) };
                    _businessAPI.PutManufacturerSetup(setups);
                }
            }
            catch (Exception ex)
            {
                log4net.l.log.ErrorFormat("ChangePasswordWindowViewModel::DeleteOldPassword: {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// Each pass reads the store again and deletes the entry with the earliest timestamp,
        /// writing once per deletion. For example, twelve entries with a limit of ten take two
        /// passes and two writes.
        /// </summary>
        void DeleteOldestPasswords(int numberOfPasswordsToKeep)
        {
            try
            {
                OldPasswordCollection collection;
                while ((collection = GetOldPasswordCollection()).OldPasswords.Count > numberOfPasswordsToKeep)
                {
                    DeleteOldPassword(collection.OldPasswords.OrderBy(x => x.Timestamp).First().Timestamp);
                }
            }
            catch (Exception ex)
            {
                log4net.l.log.ErrorFormat("ChangePasswordWindowViewModel::DeleteOldestPasswords: {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// Setting DialogResult to false reports a cancel to the caller. A parameter that is not a
        /// Window is ignored.
        /// </summary>
        private void OnCancelCommand(object obj)
        {
            Window currentWindow = obj as Window;
            if (currentWindow != null)
            {
                currentWindow.DialogResult = false;
            }
        }
    }


    /// <summary>
    /// BinaryFormatter stores the fields, so the blob holds Timestamp and the encrypted _password,
    /// not the plain text.
    /// </summary>
    [Serializable()]
    // This represent one old password	
    public class OldPassword
    {
        public DateTime Timestamp { get; set; }

        private string _password;

        /// <summary>
        /// Each read decrypts and each write encrypts. This is why the history comparison in
        /// OnOkCommand works on plain text while only encrypted text is serialized.
        /// </summary>
        public string Password
        {
            get
            {
                return SimpleStringEncrypter.Decrypt(_password);
            }
            set
            {
                // Encrypt password to avoid clear text in user manager setup
                _password = SimpleStringEncrypter.Encrypt(value);
            }
        }
    }

    // This contains old passwords for one user
    [Serializable()]
    public class OldPasswordCollection
    {
        /// <summary>
        /// Gives a new collection an empty list. A deserialized collection gets its list from the
        /// blob.
        /// </summary>
        public OldPasswordCollection()
        {
            OldPasswords = new List<OldPassword>();
        }

        public List<OldPassword> OldPasswords { get; private set; }

        /// <summary>
        /// Serializes the whole object graph: this collection, its list and every OldPassword in
        /// it.
        /// </summary>
        public byte[] ToBlob()
        {
            using (var stream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, this);
                var value = stream.GetBuffer();
                stream.Close();

                return value;
            }
        }

        /// <summary>
        /// Deserializes only through OldPasswordCollectionBinder, so any other type name in the
        /// blob makes Deserialize throw.
        /// </summary>
        public static OldPasswordCollection FromBlob(byte[] blob)
        {
            using (MemoryStream memStream = new MemoryStream(blob))
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Binder = new OldPasswordCollectionBinder();
                memStream.Seek(0, SeekOrigin.Begin);
                OldPasswordCollection result = (OldPasswordCollection)bf.Deserialize(memStream);
                return result;
            }
        }
    }

    // Only allows the old password types to be read back from stored data
    sealed class OldPasswordCollectionBinder : SerializationBinder
    {
        /// <summary>
        /// Matches on type name only and ignores the assembly name. It accepts the collection, the
        /// element type, an element array and any List of OldPassword whose name starts with the
        /// shown prefix. Any other name, including null, throws SerializationException.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            string oldPasswordName = typeof(OldPassword).FullName;
            if (typeName == typeof(OldPasswordCollection).FullName)
                return typeof(OldPasswordCollection);
            if (typeName == oldPasswordName)
                return typeof(OldPassword);
            if (typeName == oldPasswordName + "[]")
                return typeof(OldPassword[]);
            if (typeName != null && typeName.StartsWith("System.Collections.Generic.List`1[[" + oldPasswordName + ",", StringComparison.Ordinal))
                return typeof(List<OldPassword>);
            throw new SerializationException("Unexpected type in old password data: " + typeName);
        }
    }
}
