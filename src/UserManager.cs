/*
 * Wraps a BusinessAPI instance to read and write login settings, users and roles, converting
 * between the local User, UserRole and LoginSystemInf types and the Noah4 data objects. Most
 * requests go through DatabaseCommandHandler, which hands a Noah4SystemCommand by reference to
 * HandleNoahDataWrapper and returns whatever object the call leaves there. Login settings go
 * through DataAccessNoLogin instead, and the SaveData flag separates the write from the read. A
 * User is built by using its Rights value as an index into a role array fetched with it, so
 * user-returning methods also load the roles. The class also scores password strength and runs a
 * WPF dialog flow that checks an administrator can still log on.
 */
using System.Collections.Generic;
using NoahSystemCS_SharedLib;
using Privevex.Noah.BusinessAPI;
using System;
using System.Linq;
using Privevex.Noah.NoahDataInterfaces;
using PRIVEVEX.Noah.CommonUtil;
using log4net;

namespace UserManager
{
	public class UserManager
	{
        /// <summary>
        /// Every database command throws ApplicationException while this is null.
        /// </summary>
        public BusinessAPI noah;
        /// <summary>
        /// Only GetLoginSystemInf sets this cache, and GetUserList reads users and roles from it
        /// right after refreshing it.
        /// </summary>
        private Noah4LoginSystemInf theLoginSystemInf;

        public UserManager(BusinessAPI bs, ILog log = null)
        {
            noah = bs;
            // A supplied log replaces l.log; with no log argument the existing l.log is left as it
            // is.
            if (log != null) l.log = log;
        }

        #region Helpers

        /// <summary>
        /// Copies each setting field one-for-one. SaveData is not set here, so each caller sets it
        /// for its own direction.
        /// </summary>
        private Noah4LoginSystemInf ToNoah4LoginSystemInf(LoginSystemInf lsi)
        {
            return new Noah4LoginSystemInf
            {
                LoginSystemEnabled = lsi.LoginSystemEnabled,
                DefaultUserID = lsi.DefaultUserID,
                LockAccountAfterBadAtempts = lsi.LockAccountAfterBadAtempts,
                PasswordNeverExpires = lsi.PasswordNeverExpires,
                PasswordExpiresAfter = lsi.PasswordExpiresAfter,
                ForcePasswordChange = lsi.ForcePasswordChange,
                PasswordReminder = lsi.PasswordReminder,
                ForceStrongPassword = lsi.ForceStrongPassword,
                UseNoahLogin = lsi.UseNoahLogin,                
                UseActiveDirectory = lsi.UseActiveDirectory,
                UseOpenID = lsi.UseOpenID,
                OpenIDClientId = lsi.OpenIDClientId,
                OpenIDResource = lsi.OpenIDResource,
                OpenIDAuthority = lsi.OpenIDAuthority,
                OpenIDRedirectUrl = lsi.OpenIDRedirectUrl,
                RoleOrGroupAdministrator = lsi.RoleOrGroupAdministrator,
                RoleOrGroupLevel1User = lsi.RoleOrGroupLevel1User,
                RoleOrGroupLevel2User = lsi.RoleOrGroupLevel2User,
                AllowCreateUserAtLogon = lsi.AllowCreateUserAtLogon,
                RequireExportPassword = lsi.RequireExportPassword,
                RequireExportNote = lsi.RequireExportNote,
            };
        }
        #endregion

        #region LoginSystemInf

        public void SetLoginSystemInf(LoginSystemInf lsi)
        {
            Noah4LoginSystemInf ni = ToNoah4LoginSystemInf(lsi);
            // GetLoginSystemInf sends SaveData false and reads the returned object; here it is
            // true and the return value is ignored.
            ni.SaveData = true;
            noah.DataAccessNoLogin(ni);
        }

        public LoginSystemInf GetLoginSystemInf()
        {
            Noah4LoginSystemInf ni = new Noah4LoginSystemInf();
            ni.SaveData = false;
            // The reply is cast back to the settings type and cached before being wrapped, so
            // GetUserList can read its user and role arrays.
            ni = (Noah4LoginSystemInf)noah.DataAccessNoLogin(ni);
            theLoginSystemInf = ni;
            return new LoginSystemInf(ni);
        }

        #endregion 

        #region User Validation

        /// <summary>
        /// Validation of User Name & Password
        /// </summary>
        public User ValidateUser(string UserName, string Password, bool checkpassword)
        {
            // Returns a User only when the reply carries a user whose UserActive is set; an
            // unknown user and an inactive one both give null.
            Noah4ValidateUser n4vu = CreateNoah4ValidateUser(UserName, Password, checkpassword);
            Noah4ValidateUserReply n4vur = DatabaseCommandHandler(new Noah4SystemCommand { Command = Noah4SystemCommandEnum.ValidateUser, Data = n4vu }) as Noah4ValidateUserReply;
            if (n4vur.User != null && n4vur.User.UserActive)
            {
                // Roles are fetched only after a successful validation because ToUser needs the
                // role array to resolve the user's Rights index.
                Noah4UserRole[] roles = DatabaseCommandHandler(new Noah4SystemCommand { Command = Noah4SystemCommandEnum.GetUserRoles }) as Noah4UserRole[];
                UserRole[] newroles = ToUserRoles(roles);
                return ToUser(n4vur.User, newroles);
            }
            return null;
        }

        private Noah4ValidateUser CreateNoah4ValidateUser(string UserName, string Password, bool checkpassword)
        {
            // A null password is hashed as an empty string, and a null user name is sent as "", so
            // the request never carries nulls.
            string passwordClientHash = PasswordHash.CreateClientHash(Password ?? string.Empty);
            Noah4ValidateUser n4vu = new Noah4ValidateUser
            {
                UserName = UserName ?? "",
                PasswordHashCode = Password != null ? Password.GetHashCode() : 0,
                ValidatePassword = checkpassword,
                PasswordClientHash = passwordClientHash
            };
            return n4vu;
        }

        public User ValidateUserSingleSignOn(string[] providerKeys, LoginProvider loginProvider, RoleID role, string userName, string password, out ValidateUserResult result)
        {
            // string.Join lists the provider keys as 'a','b' inside the outer quotes of the format
            // string.
            l.log.DebugFormat("UserManager.ValidateUserSingleSignOn: providerKeys='{0}'  loginProvider={1} role={2} userName='{3}'", string.Join("','", providerKeys), loginProvider, role, userName);
            // Password checking is always requested on this path.
            Noah4ValidateUserSingleSignOn n4vu = CreateNoah4ValidateUserSingleSignOn(providerKeys, loginProvider, role, userName, password, true);
            Noah4ValidateUserReply n4vur = DatabaseCommandHandler(new Noah4SystemCommand { Command = Noah4SystemCommandEnum.ValidateUserSingleSignOn, Data = n4vu }) as Noah4ValidateUserReply;
            // The reply's result is kept unless a user comes back inactive. Example: the reply has
            // an inactive user and a success result, so the caller gets ResultInvalidAccount and
            // null.
            result = n4vur.Result;
            if (n4vur.User != null)
            {
                if (n4vur.User.UserActive)
                {
                    Noah4UserRole[] roles = DatabaseCommandHandler(new Noah4SystemCommand { Command = Noah4SystemCommandEnum.GetUserRoles }) as Noah4UserRole[];
                    UserRole[] newroles = ToUserRoles(roles);
                    User user = ToUser(n4vur.User, newroles);
                    l.log.DebugFormat("UserManager.ValidateUserSingleSignOn: user.UserName='{0}'  user.Role={1} result={2}", user?.UserName, user?.Role, result);
                    return user;
                }
                result = ValidateUserResult.ResultInvalidAccount;
            }
            l.log.DebugFormat("UserManager.ValidateUserSingleSignOn: No user found. result={0}", result);
            return null;
        }

        /// <summary>
        /// Reuses CreateNoah4ValidateUser for the null handling and hashing, then copies those four
        /// fields into the single sign-on request with the provider data added.
        /// </summary>
        private Noah4ValidateUserSingleSignOn CreateNoah4ValidateUserSingleSignOn(string[] providerKeys, LoginProvider loginProvider, RoleID role, string userName, string password, bool checkpassword)
        {
            Noah4ValidateUser n4vu = CreateNoah4ValidateUser(userName, password, checkpassword);
            Noah4ValidateUserSingleSignOn n4vuss = new Noah4ValidateUserSingleSignOn
            {
                UserName = n4vu.UserName,
                PasswordHashCode = n4vu.PasswordHashCode,
                ValidatePassword = n4vu.ValidatePassword,
                PasswordClientHash = n4vu.PasswordClientHash,
                ProviderKeys = providerKeys,
                LoginProvider = loginProvider,
                Role = role,
            };
            return n4vuss;
        }

        /// <summary>
        /// Sends one request that carries all the given keys for the provider, and deleteID is
        /// passed through unchanged. Nothing is returned.
        /// </summary>
        public void ManageSingleSignOnID(int userID, string[] providerKeys, LoginProvider loginProvider, bool deleteID)
        {
            Noah4ManageSingleSignOnID mssoi = new Noah4ManageSingleSignOnID()
            {
                UserID = userID,
                LoginProvider = loginProvider,
                ProviderKeys = providerKeys,
                DeleteID = deleteID
            };
            DatabaseCommandHandler(new Noah4SystemCommand { Command = Noah4SystemCommandEnum.ManageSingleSignOnID, Data = mssoi });
        }

        public string[] GetSingleSignOnID(int userID, LoginProvider loginProvider)
        {
            Noah4ManageSingleSignOnID mssoi = new Noah4ManageSingleSignOnID()
            {
                UserID = userID,
                LoginProvider = loginProvider,
                DeleteID = false
            };
            // The reply is cast to provider/key pairs and filtered to the requested provider
            // again, and only the key strings are returned.
            var kvs = (DatabaseCommandHandler(new Noah4SystemCommand { Command = Noah4SystemCommandEnum.GetSingleSignOnID, Data = mssoi }) as KeyValuePair<LoginProvider, string>[]).Where(x => x.Key == loginProvider);
            return kvs.Select(x => x.Value).ToArray();
        }

        #endregion User Validation

        #region Password Strength Checker

        /// <summary>
        /// Counts which of five character classes occur, and a password is strong when it has at
        /// least three classes and at least 8 characters. Example: "abcDEF12" has lower, upper and
        /// digit, so 3 classes and length 8 give true, while "abcdefgh1" has only 2 classes and
        /// gives false.
        /// </summary>
        public bool IsPasswordStrong(string password)
        {
            if (string.IsNullOrEmpty(password))
                return false;

            int score = 0;
            int lowercase_score = 0;
            int uppercase_score = 0;
            int num_score = 0;
            int symbol_score = 0;
            int letter_score = 0;

            foreach (char c in password)
            {
                if (char.IsUpper(c))
                    ++uppercase_score;

                // Counts letters that are neither upper nor lower case, which form their own
                // class.
                if (char.IsLetter(c) && !char.IsUpper(c) && !char.IsLower(c))
                    ++letter_score;

                if (char.IsLower(c))
                    ++lowercase_score;

                if (char.IsNumber(c))
                    ++num_score;

                // Whitespace counts toward the same class as symbols and punctuation.
                if (char.IsSymbol(c) || char.IsPunctuation(c) || char.IsWhiteSpace(c))
                    ++symbol_score;
            }
            // Convert.ToInt32 maps each bool to 1 or 0, so the score is the number of classes
            // present, from 0 to 5.
            score = Convert.ToInt32(uppercase_score > 0) +
                  Convert.ToInt32(letter_score > 0) +
                  Convert.ToInt32(lowercase_score > 0) +
                  Convert.ToInt32(num_score > 0) +
                  Convert.ToInt32(symbol_score > 0);
            if (score >= 3 && password.Length >= 8)
                return true;
            return false;
        }

        #endregion

        #region UserRoles

        /// <summary>
        /// A null input gives null, not an empty array. Order is kept, so position i here matches
        /// the index ToUser reads with a user's Rights value.
        /// </summary>
        private UserRole[] ToUserRoles(Noah4UserRole[] n4urs)
        {
            UserRole[] ret = null;
            if (n4urs != null)
            {
                ret = new UserRole[n4urs.Length];
                for (int i = 0; i < ret.Length; i++)
                {
                    ret[i] = new UserRole(n4urs[i]);
                }
            }

            return ret;
        }

        public UserRole[] GetUserRoles()
        {
            Noah4UserRole[] n4urs = DatabaseCommandHandler(new Noah4SystemCommand { Command = Noah4SystemCommandEnum.GetUserRoles }) as Noah4UserRole[];
            return ToUserRoles(n4urs);
        }

        /// <summary>
        /// Same conversion as GetUserRoles, but uses the GetDefaultUserRoles command.
        /// </summary>
        public UserRole[] GetDefaultUserRoles()
        {
            Noah4UserRole[] n4urs = DatabaseCommandHandler(new Noah4SystemCommand { Command = Noah4SystemCommandEnum.GetDefaultUserRoles }) as Noah4UserRole[];
            return ToUserRoles(n4urs);
        }

        public UserRole GetUserRole(RoleID RoleID)
        {
            // A reply that is not a role (for example null) makes this return null.
            Noah4UserRole n4ur = DatabaseCommandHandler(new Noah4SystemCommand { Command = Noah4SystemCommandEnum.GetUserRole, Data = RoleID }) as Noah4UserRole;
            if (n4ur != null)
            {
                return new UserRole(n4ur);
            }

            return null;
        }

        public UserRole GetUserRoleFromUserID(int UserID)
        {
            Noah4UserRole n4ur = DatabaseCommandHandler(new Noah4SystemCommand { Command = Noah4SystemCommandEnum.GetUserRoleFromUserID, Data = UserID }) as Noah4UserRole;
            if (n4ur == null)
                return null;
            return new UserRole(n4ur);
        }

        /// <summary>
        /// RoleName maps to Name; RoleID and Rights are copied unchanged.
        /// </summary>
        private Noah4UserRole ToNoah4UserRole(UserRole ur)
        {
            return new Noah4UserRole()
            {
                RoleID = ur.RoleID,
                Name = ur.RoleName,
                Rights = ur.Rights
            };
        }

        public void PutUserRole(UserRole ur)
        {
            DatabaseCommandHandler(new Noah4SystemCommand { Command = Noah4SystemCommandEnum.PutUserRole, Data = ToNoah4UserRole(ur) });
        }

        /// <summary>
        /// Sends one PutUserRole command per role in array order, so an exception partway leaves
        /// the earlier roles already sent.
        /// </summary>
        public void PutUserRoles(UserRole[] urs)
        {
            foreach (UserRole ur in urs)
            {
                PutUserRole(ur);
            }
        }
        #endregion

        #region Users

        /// <summary>
        /// Role is taken as UserRoles[n4u.Rights], so the role array must be positioned so that
        /// index equals the stored Rights value. ToNoah4User writes (int)Role.RoleID back into
        /// Rights, so a round trip holds only when each role's RoleID equals its position. A null
        /// array or an out-of-range value throws.
        /// </summary>
        private User ToUser(Noah4User n4u, UserRole[] UserRoles)
        {

            if (n4u == null)
                return null;

            return new User
            {
                CreateDate = n4u.CreateDate,
                Id = n4u.ID,
                Initials = n4u.Initials,
                LastChangedPswd = n4u.LastChangedPswd,
                Name = n4u.Name,
                Password = n4u.Password,
                Role = UserRoles[n4u.Rights],
                UserActive = n4u.UserActive,
                UserName = n4u.UserName,
                BusinessSystemSigning = n4u.BusinessSystemSigning,
                BusinessSystemUserID = n4u.BusinessSystemUserID,
                UserGUID = n4u.UserGUID
            };
        }

        /// <summary>
        /// Null in gives null out. Role must be set, because its RoleID becomes the stored Rights
        /// value.
        /// </summary>
        public Noah4User ToNoah4User(User u)
        {
            if (u == null)
                return null;
            return new Noah4User
            {
                CreateDate = u.CreateDate,
                ID = u.Id,
                Initials = u.Initials,
                LastChangedPswd = u.LastChangedPswd,
                Name = u.Name,
                Password = u.Password,
                Rights = (int)u.Role.RoleID,
                UserActive = u.UserActive,
                UserName = u.UserName,
                BusinessSystemSigning = u.BusinessSystemSigning,
                BusinessSystemUserID = u.BusinessSystemUserID,
                UserGUID = u.UserGUID
            };
        }

        /// <summary>
        /// Roles are fetched once and shared by every user. If the user reply is not an array, the
        /// result is null rather than empty.
        /// </summary>
        public User[] GetUsers()
        {
            User[] users = null;
            Noah4User[] n4users = DatabaseCommandHandler(new Noah4SystemCommand { Command = Noah4SystemCommandEnum.GetUsers }) as Noah4User[];
            Noah4UserRole[] n4urs = DatabaseCommandHandler(new Noah4SystemCommand { Command = Noah4SystemCommandEnum.GetUserRoles }) as Noah4UserRole[];
            UserRole[] UserRoles = ToUserRoles(n4urs);
            if (n4users != null)
            {
                users = new User[n4users.Length];
                for (int i = 0; i < n4users.Length; i++)
                {
                    users[i] = ToUser(n4users[i], UserRoles);
                }
            }
            return users;
        }

        /// <summary>
        /// Maps user ID to user name without loading roles. Dictionary.Add throws if two users
        /// share an ID.
        /// </summary>
        public Dictionary<int, string> GetAllUserNames()
        {
            Dictionary<int, string> userNamesDictionary = null;
            Noah4User[] n4users = DatabaseCommandHandler(new Noah4SystemCommand { Command = Noah4SystemCommandEnum.GetUsers }) as Noah4User[];
            if (n4users != null)
            {
                userNamesDictionary = new Dictionary<int, string>();
                for (int i = 0; i < n4users.Length; i++)
                {
                    userNamesDictionary.Add(n4users[i].ID, n4users[i].UserName);
                }
            }
            return userNamesDictionary;
        }

        /// <summary>
        /// This method quickly gets the user list without re-retrieving the roles each time. It should be called if the roles do not change
        /// </summary>
        public List<User> GetUserList()
        {
            List<User> userList = null;
            // Called only to refresh theLoginSystemInf; its return value is not used, and both
            // arrays below come from that one reply.
            GetLoginSystemInf();
           
            Noah4User[] n4users = theLoginSystemInf.NoahUsers;
            Noah4UserRole[] n4urs = theLoginSystemInf.NoahUserRoles;
            UserRole[] UserRoles = ToUserRoles(n4urs);
            if (n4users != null)
            {
                userList = new List<User>();
                for (int i = 0; i < n4users.Length; i++)
                {
                    userList.Add(ToUser(n4users[i], UserRoles));
                }
            }
            return userList;
        }


        /// <summary>
        /// Replaces the password on the caller's own User object with its client hash before
        /// converting. The command's reply is cast to int and returned as the user ID.
        /// </summary>
        public int PutUser(User u)
        {
            if (u != null && u.Password != null)
            {
                u.Password = PasswordHash.CreateClientHash(u.Password);
            }
            Noah4User n4u = ToNoah4User(u);
            int userid = (int)DatabaseCommandHandler(new Noah4SystemCommand { Command = Noah4SystemCommandEnum.PutUser, Data = n4u });
            return userid;
        }

        public User GetUser(int UserID)
        {
            Noah4User n4u = DatabaseCommandHandler(new Noah4SystemCommand { Command = Noah4SystemCommandEnum.GetUser, Data = UserID }) as Noah4User;
            Noah4UserRole[] n4urs = DatabaseCommandHandler(new Noah4SystemCommand { Command = Noah4SystemCommandEnum.GetUserRoles }) as Noah4UserRole[];
            UserRole[] UserRoles = ToUserRoles(n4urs);
            return ToUser(n4u, UserRoles);
        }

        /// <summary>
        /// Only the user's Id is sent.
        /// </summary>
        public void DeletUser(User u)
        {
            DatabaseCommandHandler(new Noah4SystemCommand { Command = Noah4SystemCommandEnum.DeleteUser, Data = u.Id });
        }

        #endregion

        #region User Legged In [Authorization]

        /// <summary>
        /// Check if the user is still allowed to be loggedin to the system and assoicate the user with the session UserID
        /// </summary>
        public bool SetCurrentUserUM(out UserRole userRole)
        {
            // Starts with an empty role so the out parameter is set even when the method returns
            // false.
            userRole = new UserRole();          
            try
            {
                // When no current user is set, the ID is taken from GetUserIDFromUserManager and
                // stored; if no ID is available the method returns false.
                if(noah.CurrentUser == null)
                {
                    if (!noah.GetUserIDFromUserManager(out int userid))
                        return false;
                    noah.SetCurrentUserID(userid);
                }
                
                // Reads the role for the current user, which may have just been set above. A
                // missing role yields null here while the method still returns true.
                userRole = GetUserRoleFromUserID(noah.CurrentUser.UserID);              
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and rethrown unchanged.
                l.log.ErrorFormat("UserLoggedInCheck.Check: Exception caught: {0}", ex.ToString());
                throw;
            }
        }

        #endregion User Legged In

        #region IDatabaseConnect

        /// <summary>
        /// cmd is passed by reference so the handler can replace the command with its reply, and
        /// that replaced object is what callers cast to the type they expect.
        /// </summary>
        object DatabaseCommandHandler(object cmd)
        {
            if (noah != null)
            {
                noah.HandleNoahDataWrapper(ref cmd);
                return cmd;
            }
            else
            {
                throw new ApplicationException("BusinessAPI object not set in UsermanagerIf");
            }
        }
        #endregion // IDatabaseConnect


        /// <summary>
        /// With Active Directory enabled, the AD user's groups and role are looked up first. No
        /// groups, or a role other than Administrator, shows a message and returns false without
        /// the dialog. If the lookup itself returns false, the dialog still opens. The userManager
        /// argument, not this instance, is handed to the dialog's view model.
        /// </summary>
        public bool VerifyAdminLogonIsPossible(UserManager userManager, LoginSystemInf loginSystemInf)
        {
            bool okToGoOn = true;
            if (loginSystemInf.UseActiveDirectory)
            {
                l.log.DebugFormat("UserManager.VerifyAdminLogonIsPossible:loginSystemInf.UseActiveDirectory.");
                string[] Groups;
                RoleID role;

                if (ViewModel.UserLoginControlViewModel.GetActiveDirectoryUser(out Groups, out role, loginSystemInf, null))
                {
                    if (Groups == null || Groups.Length == 0)
                    {
                        string msg1 = Text.Get("UserAdministrationRes:txtActiveDirectoryNotFound");
                        string caption = Text.Get("UserAdministrationRes:txtActiveDirectoryNotFoundCaption");
                        BusinessSystemExternalControlsLibrary.Controls.CustomMessageBox.Show(msg1, caption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                        okToGoOn = false;
                    }
                    else if (role != RoleID.Administrator)
                    {
                        string msg1 = Text.Get("UserAdministrationRes:txtActiveDirectoryUserIsNotNoahAdministrator");
                        string caption = Text.Get("UserAdministrationRes:txtActiveDirectoryUserIsNotNoahAdministratorCaption");
                        BusinessSystemExternalControlsLibrary.Controls.CustomMessageBox.Show(msg1, caption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                        okToGoOn = false;
                    }
                }
            }
            if (okToGoOn)
            {
                // The view model is built around the window before ShowDialog, and Verified is
                // read only after the modal dialog closes.
                VerifyLogonWindow vl = new VerifyLogonWindow();
                ViewModel.VerifyLogonWindowViewModel vmd = new ViewModel.VerifyLogonWindowViewModel(vl, userManager, loginSystemInf, l.log);
                vl.ShowDialog();
                return vmd.Verified;
            }
            else
            {
                return false;
            }
        }
    }
}
