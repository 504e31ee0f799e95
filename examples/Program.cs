// The Noah program's part: it creates UserManager with its BusinessAPI (here the in-memory stand-in of stubs/).
using System;
using System.Linq;
using NoahSystemCS_SharedLib;
using Privevex.Noah.BusinessAPI;
using UserManager;

namespace Example
{
	static class Program
	{
		static void Main()
		{
			// The class is named in full because it shares its name with the imported UserManager
			// namespace.
			UserManager.UserManager um = new UserManager.UserManager(new BusinessAPI());

			// The settings are stored first so that the password and login rules are in place
			// before any user is added or checked.
			um.SetLoginSystemInf(new LoginSystemInf { LoginSystemEnabled = true, UseNoahLogin = true, ForceStrongPassword = true });
			LoginSystemInf inf = um.GetLoginSystemInf();
			Console.WriteLine("GetLoginSystemInf: LoginSystemEnabled={0} ForceStrongPassword={1}", inf.LoginSystemEnabled, inf.ForceStrongPassword);

			// The role comes from GetUserRole so the user carries UserManager's own role object;
			// the returned int is the id that the single sign-on calls and GetUser take later.
			int anna = um.PutUser(new User { UserName = "anna", Name = "Anna Berg", Initials = "AB", Password = "Audio#2024", UserActive = true, Role = um.GetUserRole(RoleID.Administrator) });
			int bert = um.PutUser(new User { UserName = "bert", Name = "Bert Holm", Initials = "BH", Password = "Fitting#77", UserActive = true, Role = um.GetUserRole(RoleID.Level2User) });
			Console.WriteLine("PutUser: anna={0} bert={1}", anna, bert);

			// ValidateUser can return null, so ?. and ?? print "null" instead of throwing.
			Console.WriteLine("ValidateUser(anna, right password): {0}", um.ValidateUser("anna", "Audio#2024", true)?.Role.RoleName ?? "null");
			Console.WriteLine("ValidateUser(anna, wrong password): {0}", um.ValidateUser("anna", "audio", true)?.Role.RoleName ?? "null");
			Console.WriteLine("IsPasswordStrong(\"audio\")={0} IsPasswordStrong(\"Audio#2024\")={1}", um.IsPasswordStrong("audio"), um.IsPasswordStrong("Audio#2024"));

			// The role is read, renamed and written back with PutUserRole before GetUserRoles
			// lists the names.
			UserRole level2 = um.GetUserRole(RoleID.Level2User);
			level2.RoleName = "Receptionist";
			um.PutUserRole(level2);
			Console.WriteLine("GetUserRoles: {0}", string.Join(", ", um.GetUserRoles().Select(r => r.RoleName)));

			// The same call is repeated below with the last flag true, and the second sign-on
			// check prints what that changes.
			um.ManageSingleSignOnID(bert, new[] { "CLINIC\\bert" }, LoginProvider.ActiveDirectory, false);
			Console.WriteLine("GetSingleSignOnID(bert): {0}", string.Join(", ", um.GetSingleSignOnID(bert, LoginProvider.ActiveDirectory)));
			ValidateUserResult result;
			// RoleID.Undefined and the two nulls are passed as they stand; the outcome is read
			// from result, and user may be null.
			User user = um.ValidateUserSingleSignOn(new[] { "CLINIC\\bert" }, LoginProvider.ActiveDirectory, RoleID.Undefined, null, null, out result);
			Console.WriteLine("ValidateUserSingleSignOn(CLINIC\\bert): {0} {1}", user?.UserName, result);
			um.ManageSingleSignOnID(bert, new[] { "CLINIC\\bert" }, LoginProvider.ActiveDirectory, true);
			user = um.ValidateUserSingleSignOn(new[] { "CLINIC\\bert" }, LoginProvider.ActiveDirectory, RoleID.Undefined, null, null, out result);
			Console.WriteLine("after unlinking: {0} {1}", user?.UserName ?? "null", result);

			UserRole role;
			Console.WriteLine("SetCurrentUserUM: {0} {1}", um.SetCurrentUserUM(out role), role.RoleName);

			// DeletUser takes the User object, so it is fetched by id first; GetUsers then shows
			// which users remain and whether they are active.
			um.DeletUser(um.GetUser(bert));
			foreach (User u in um.GetUsers())
				Console.WriteLine("GetUsers: {0} {1} {2} active={3}", u.Id, u.UserName, u.Role.RoleName, u.UserActive);
		}
	}
}
