/*
 * Holds the login system settings as plain settable properties. They are either set one by one
 * through the empty constructor or copied from a Noah4LoginSystemInf by the second constructor.
 */
using NoahSystemCS_SharedLib;

namespace UserManager
{
	/// <summary>
	/// The settings of the login system: how users log on and which password rules apply.
	/// </summary>
	public class LoginSystemInf
	{
		/// <summary>
		/// Lets callers build the settings with an object initializer; properties not set keep
		/// their defaults (false, 0, null).
		/// </summary>
		public LoginSystemInf()
		{
		}

		/// <summary>
		/// Copies all 21 properties by name from ni; a property added to this class must also be
		/// assigned here or it stays at its default, and a null ni throws NullReferenceException.
		/// </summary>
		public LoginSystemInf(Noah4LoginSystemInf ni)
		{
			LoginSystemEnabled = ni.LoginSystemEnabled;
			DefaultUserID = ni.DefaultUserID;
			LockAccountAfterBadAtempts = ni.LockAccountAfterBadAtempts;
			PasswordNeverExpires = ni.PasswordNeverExpires;
			PasswordExpiresAfter = ni.PasswordExpiresAfter;
			ForcePasswordChange = ni.ForcePasswordChange;
			PasswordReminder = ni.PasswordReminder;
			ForceStrongPassword = ni.ForceStrongPassword;
			UseNoahLogin = ni.UseNoahLogin;
			UseActiveDirectory = ni.UseActiveDirectory;
			UseOpenID = ni.UseOpenID;
			OpenIDClientId = ni.OpenIDClientId;
			OpenIDResource = ni.OpenIDResource;
			OpenIDAuthority = ni.OpenIDAuthority;
			OpenIDRedirectUrl = ni.OpenIDRedirectUrl;
			RoleOrGroupAdministrator = ni.RoleOrGroupAdministrator;
			RoleOrGroupLevel1User = ni.RoleOrGroupLevel1User;
			RoleOrGroupLevel2User = ni.RoleOrGroupLevel2User;
			AllowCreateUserAtLogon = ni.AllowCreateUserAtLogon;
			RequireExportPassword = ni.RequireExportPassword;
			RequireExportNote = ni.RequireExportNote;
		}

		public bool LoginSystemEnabled { get; set; }

		public int DefaultUserID { get; set; }

		public int LockAccountAfterBadAtempts { get; set; }

		public bool PasswordNeverExpires { get; set; }

		public int PasswordExpiresAfter { get; set; }

		public bool ForcePasswordChange { get; set; }

		public int PasswordReminder { get; set; }

		public bool ForceStrongPassword { get; set; }

		public bool UseNoahLogin { get; set; }

		public bool UseActiveDirectory { get; set; }

		public bool UseOpenID { get; set; }

		public string OpenIDClientId { get; set; }

		public string OpenIDResource { get; set; }

		public string OpenIDAuthority { get; set; }

		public string OpenIDRedirectUrl { get; set; }

		/// <summary>
		/// Null or empty leaves the role unmatched. Otherwise the value is checked as a Windows
		/// group, or against an OpenID claim with braces stripped, trimmed, lower-cased and matched
		/// at the claim's end; Administrator is tried before Level1User and Level2User.
		/// </summary>
		public string RoleOrGroupAdministrator { get; set; }

		public string RoleOrGroupLevel1User { get; set; }

		public string RoleOrGroupLevel2User { get; set; }

		public bool AllowCreateUserAtLogon { get; set; }

		public bool RequireExportPassword { get; set; }

		public bool RequireExportNote { get; set; }
	}
}
