// Stand-in for the maker's Privevex.Noah.BusinessAPI, the Noah server's client: here one in-memory Noah database
// that holds users, roles, login settings, single-sign-on ids, manufacturer setups and the logged-on user,
// and answers the commands that UserManager sends.
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using NoahSystemCS_SharedLib;
using Privevex.Noah.NoahDataInterfaces;

namespace Privevex.Noah.BusinessAPI
{
	public enum HIPAUserActivityInf
	{
		changePassword,
	}

	public class ManufacturerSetup
	{
		public ManufacturerSetup(int manufacturerID, string key, byte[] data)
		{
			ManufacturerID = manufacturerID;
			Key = key;
			Data = data;
		}

		public int ManufacturerID { get; }
		public string Key { get; }
		public byte[] Data { get; }
	}

	public class CurrentUserInf
	{
		public int UserID { get; set; }
	}

	public class BusinessAPI
	{
		readonly List<Noah4User> users = new List<Noah4User>();
		readonly Noah4UserRole[] roles = DefaultRoles();
		readonly List<(int UserID, LoginProvider Provider, string Key)> singleSignOnIDs = new List<(int, LoginProvider, string)>();
		readonly Dictionary<(int, string), ManufacturerSetup> manufacturerSetups = new Dictionary<(int, string), ManufacturerSetup>();
		Noah4LoginSystemInf loginSystemInf = new Noah4LoginSystemInf();
		int loggedOnUserID;

		public CurrentUserInf CurrentUser { get; private set; }

		public bool HIPAALogEnabled { get; set; } = true;

		static Noah4UserRole[] DefaultRoles()
		{
			return new[]
			{
				new Noah4UserRole { RoleID = RoleID.Administrator, Name = "Administrator", Rights = UserRights.ReadData | UserRights.WriteData | UserRights.DeleteData | UserRights.UserAdministration },
				new Noah4UserRole { RoleID = RoleID.Level1User, Name = "Level 1 user", Rights = UserRights.ReadData | UserRights.WriteData | UserRights.DeleteData },
				new Noah4UserRole { RoleID = RoleID.Level2User, Name = "Level 2 user", Rights = UserRights.ReadData | UserRights.WriteData },
			};
		}

		static bool IsRealRole(RoleID role)
		{
			return role >= RoleID.Administrator && role <= RoleID.Level2User;
		}

		Noah4User FindUser(int id)
		{
			return users.FirstOrDefault(u => u.ID == id);
		}

		public void HandleNoahDataWrapper(ref object data)
		{
			Noah4SystemCommand command = (Noah4SystemCommand)data;
			switch (command.Command)
			{
				case Noah4SystemCommandEnum.ValidateUser:
					data = ValidateUser((Noah4ValidateUser)command.Data);
					break;
				case Noah4SystemCommandEnum.ValidateUserSingleSignOn:
					data = ValidateUserSingleSignOn((Noah4ValidateUserSingleSignOn)command.Data);
					break;
				case Noah4SystemCommandEnum.ManageSingleSignOnID:
					ManageSingleSignOnID((Noah4ManageSingleSignOnID)command.Data);
					data = null;
					break;
				case Noah4SystemCommandEnum.GetSingleSignOnID:
					int userID = ((Noah4ManageSingleSignOnID)command.Data).UserID;
					data = singleSignOnIDs.Where(s => s.UserID == userID).Select(s => new KeyValuePair<LoginProvider, string>(s.Provider, s.Key)).ToArray();
					break;
				case Noah4SystemCommandEnum.GetUserRoles:
					data = roles.ToArray();
					break;
				case Noah4SystemCommandEnum.GetDefaultUserRoles:
					data = DefaultRoles();
					break;
				case Noah4SystemCommandEnum.GetUserRole:
					data = roles.FirstOrDefault(r => r.RoleID == (RoleID)command.Data);
					break;
				case Noah4SystemCommandEnum.GetUserRoleFromUserID:
					Noah4User user = FindUser((int)command.Data);
					data = user == null ? null : roles[user.Rights];
					break;
				case Noah4SystemCommandEnum.PutUserRole:
					Noah4UserRole role = (Noah4UserRole)command.Data;
					roles[Array.FindIndex(roles, r => r.RoleID == role.RoleID)] = role;
					data = null;
					break;
				case Noah4SystemCommandEnum.GetUsers:
					data = users.ToArray();
					break;
				case Noah4SystemCommandEnum.GetUser:
					data = FindUser((int)command.Data);
					break;
				case Noah4SystemCommandEnum.PutUser:
					data = PutUser((Noah4User)command.Data);
					break;
				case Noah4SystemCommandEnum.DeleteUser:
					FindUser((int)command.Data).UserActive = false;
					data = null;
					break;
				default:
					throw new NotSupportedException("Noah4SystemCommand " + command.Command);
			}
		}

		// ID 0 (or an unknown ID) adds the user with the next ID; a known ID replaces that user, keeping its password when none is sent.
		int PutUser(Noah4User user)
		{
			if (!IsRealRole((RoleID)user.Rights))
				user.Rights = (int)RoleID.Level2User;
			Noah4User stored = FindUser(user.ID);
			if (stored == null)
			{
				user.ID = users.Count == 0 ? 1 : users.Max(u => u.ID) + 1;
				users.Add(user);
			}
			else
			{
				user.Password = user.Password ?? stored.Password;
				users[users.IndexOf(stored)] = user;
			}
			return user.ID;
		}

		Noah4User FindAccount(Noah4ValidateUser validate)
		{
			Noah4User user = users.FirstOrDefault(u => string.Equals(u.UserName, validate.UserName, StringComparison.OrdinalIgnoreCase));
			return user != null && (!validate.ValidatePassword || user.Password == validate.PasswordClientHash) ? user : null;
		}

		Noah4ValidateUserReply LoggedOn(Noah4User user)
		{
			if (user.UserActive)
				loggedOnUserID = user.ID;
			return new Noah4ValidateUserReply { User = user, Result = ValidateUserResult.ResultOK };
		}

		Noah4ValidateUserReply ValidateUser(Noah4ValidateUser validate)
		{
			Noah4User user = FindAccount(validate);
			return user == null ? new Noah4ValidateUserReply { Result = ValidateUserResult.ResultInvalidAccount } : LoggedOn(user);
		}

		Noah4ValidateUserReply ValidateUserSingleSignOn(Noah4ValidateUserSingleSignOn validate)
		{
			var link = singleSignOnIDs.FirstOrDefault(s => s.Provider == validate.LoginProvider && validate.ProviderKeys.Contains(s.Key));
			Noah4User user = link.Key == null ? null : FindUser(link.UserID);
			if (user != null)
			{
				if (IsRealRole(validate.Role))
					user.Rights = (int)validate.Role;
				return LoggedOn(user);
			}
			if (string.IsNullOrEmpty(validate.UserName))
				return new Noah4ValidateUserReply { Result = ValidateUserResult.ExistsUnlinked };
			user = FindAccount(validate);
			if (user == null)
				return new Noah4ValidateUserReply { Result = ValidateUserResult.ResultInvalidAccount };
			if (singleSignOnIDs.Any(s => s.UserID == user.ID && s.Provider == validate.LoginProvider))
				return new Noah4ValidateUserReply { Result = ValidateUserResult.ExistsLinked };
			ManageSingleSignOnID(new Noah4ManageSingleSignOnID { UserID = user.ID, LoginProvider = validate.LoginProvider, ProviderKeys = validate.ProviderKeys });
			return LoggedOn(user);
		}

		// A key of a provider stands for one Noah user: linking it moves it there, DeleteID removes it.
		void ManageSingleSignOnID(Noah4ManageSingleSignOnID manage)
		{
			singleSignOnIDs.RemoveAll(s => s.Provider == manage.LoginProvider && manage.ProviderKeys.Contains(s.Key));
			if (!manage.DeleteID)
				singleSignOnIDs.AddRange(manage.ProviderKeys.Select(key => (manage.UserID, manage.LoginProvider, key)));
		}

		public object DataAccessNoLogin(Noah4LoginSystemInf inf)
		{
			if (inf.SaveData)
			{
				loginSystemInf = inf;
				return inf;
			}
			loginSystemInf.NoahUsers = users.ToArray();
			loginSystemInf.NoahUserRoles = roles.ToArray();
			return loginSystemInf;
		}

		public bool GetUserIDFromUserManager(out int userID)
		{
			userID = loggedOnUserID;
			return userID != 0;
		}

		public void SetCurrentUserID(int userID)
		{
			CurrentUser = new CurrentUserInf { UserID = userID };
		}

		public ManufacturerSetup[] GetManufacturerSetup(int manufacturerID, string[] keys)
		{
			return keys.Where(key => manufacturerSetups.ContainsKey((manufacturerID, key))).Select(key => manufacturerSetups[(manufacturerID, key)]).ToArray();
		}

		public void PutManufacturerSetup(ManufacturerSetup[] setups)
		{
			foreach (ManufacturerSetup setup in setups)
				manufacturerSetups[(setup.ManufacturerID, setup.Key)] = setup;
		}

		public void HIPAALogUserActivity(HIPAUserActivityInf activity, string text)
		{
			l.log.InfoFormat("HIPAA {0}: {1}", activity, text);
		}

		// Creates the user of a single-sign-on logon (or updates and reactivates the one whose ID is set) and links its keys; 0 means done.
		public int ValidateLogin(string userName, ValidateLogin validateLogin, out int newUserId)
		{
			if (IsRealRole(validateLogin.providerType))
				validateLogin.user.Rights = (int)validateLogin.providerType;
			validateLogin.user.UserActive = true;
			newUserId = PutUser(validateLogin.user);
			validateLogin.manageSingleSignOnID.UserID = newUserId;
			ManageSingleSignOnID(validateLogin.manageSingleSignOnID);
			return 0;
		}
	}
}
