// Stand-in for the maker's NoahSystemCS_SharedLib: the data types that Noah and its server exchange.
using System;

namespace NoahSystemCS_SharedLib
{
	// Administrator, Level1User and Level2User index the role list; the other two lie outside it.
	public enum RoleID
	{
		Administrator = 0,
		Level1User = 1,
		Level2User = 2,
		RoleIDNone = -1,
		Undefined = -2,
	}

	[Flags]
	public enum UserRights
	{
		UserNone = 0,
		ReadData = 1,
		WriteData = 2,
		DeleteData = 4,
		UserAdministration = 8,
	}

	public enum LoginProvider
	{
		ActiveDirectory,
		OpenID,
	}

	public enum ValidateUserResult
	{
		ResultOK,
		ResultInvalidAccount,
		ExistsLinked,
		ExistsUnlinked,
	}

	public class Noah4User
	{
		public int ID;
		public string UserName;
		public string Name;
		public string Initials;
		public string Password;
		public int Rights;
		public bool UserActive;
		public DateTime CreateDate;
		public DateTime LastChangedPswd;
		public bool BusinessSystemSigning;
		public string BusinessSystemUserID;
		public Guid UserGUID;
	}

	public class Noah4UserRole
	{
		public RoleID RoleID;
		public string Name;
		public UserRights Rights;
	}

	public class Noah4ValidateUser
	{
		public string UserName;
		public int PasswordHashCode;
		public bool ValidatePassword;
		public string PasswordClientHash;
	}

	public class Noah4ValidateUserSingleSignOn : Noah4ValidateUser
	{
		public string[] ProviderKeys;
		public LoginProvider LoginProvider;
		public RoleID Role;
	}

	public class Noah4ValidateUserReply
	{
		public Noah4User User;
		public ValidateUserResult Result;
	}

	public class Noah4ManageSingleSignOnID
	{
		public int UserID;
		public LoginProvider LoginProvider;
		public string[] ProviderKeys;
		public bool DeleteID;
	}

	public class ValidateLogin
	{
		public Noah4User user;
		public Noah4ManageSingleSignOnID manageSingleSignOnID;
		public RoleID providerType;
		public string Password;
	}

	public class Noah4LoginSystemInf
	{
		public bool SaveData;
		public Noah4User[] NoahUsers;
		public Noah4UserRole[] NoahUserRoles;

		public bool LoginSystemEnabled;
		public int DefaultUserID;
		public int LockAccountAfterBadAtempts;
		public bool PasswordNeverExpires;
		public int PasswordExpiresAfter;
		public bool ForcePasswordChange;
		public int PasswordReminder;
		public bool ForceStrongPassword;
		public bool UseNoahLogin;
		public bool UseActiveDirectory;
		public bool UseOpenID;
		public string OpenIDClientId;
		public string OpenIDResource;
		public string OpenIDAuthority;
		public string OpenIDRedirectUrl;
		public string RoleOrGroupAdministrator;
		public string RoleOrGroupLevel1User;
		public string RoleOrGroupLevel2User;
		public bool AllowCreateUserAtLogon;
		public bool RequireExportPassword;
		public bool RequireExportNote;
	}
}
