/*
 * Drives UserManager through its public calls over an in-memory BusinessAPI: login settings,
 * users, roles, password strength, single-sign-on linking and logon, the current user and the
 * stored password history. xUnit builds a new instance for each test, so every test starts from an
 * empty API with the default roles.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using NoahSystemCS_SharedLib;
using Privevex.Noah.BusinessAPI;
using PRIVEVEX.Noah.CommonUtil;
using UserManager;
using UserManager.ViewModel;
using Xunit;

namespace UserManagerTests
{
	// UserManager as the Noah program joins it, over the in-memory BusinessAPI stand-in.
	public class UserManagerTests
	{
		/// <summary>
		/// um is handed this same api, so the test can read CurrentUser straight from the API after
		/// calling um.
		/// </summary>
		readonly BusinessAPI api = new BusinessAPI();
		readonly UserManager.UserManager um;

		public UserManagerTests()
		{
			um = new UserManager.UserManager(api);
		}

		int AddUser(string userName, string password, RoleID role)
		{
			// The initials are the first two letters upper-cased, so a user name shorter than two
			// characters makes Substring throw.
			return um.PutUser(new User { UserName = userName, Name = userName + " Smith", Initials = userName.Substring(0, 2).ToUpper(), Password = password, UserActive = true, Role = um.GetUserRole(role) });
		}

		[Fact]
		public void LoginSystemSettingsAreSavedAndReadBack()
		{
			// UseActiveDirectory is left at its default false, which the next assertion checks
			// along with the values that were set.
			um.SetLoginSystemInf(new LoginSystemInf { LoginSystemEnabled = true, ForceStrongPassword = true, PasswordExpiresAfter = 90, UseOpenID = true, RoleOrGroupAdministrator = "NoahAdmins" });
			LoginSystemInf read = um.GetLoginSystemInf();
			Assert.True(read.LoginSystemEnabled && read.ForceStrongPassword && read.UseOpenID && !read.UseActiveDirectory);
			Assert.Equal(90, read.PasswordExpiresAfter);
			Assert.Equal("NoahAdmins", read.RoleOrGroupAdministrator);
		}

		[Fact]
		public void UsersArePutAndRead()
		{
			int id = AddUser("anna", "Secret#2024", RoleID.Level1User);
			User user = um.GetUser(id);
			Assert.Equal("anna", user.UserName);
			// The plain password given to AddUser is expected back as its client hash, not as
			// plain text.
			Assert.Equal(PasswordHash.CreateClientHash("Secret#2024"), user.Password);
			Assert.Equal(RoleID.Level1User, user.Role.RoleID);
			// GetAllUserNames is looked up by user ID.
			Assert.Equal("anna", um.GetAllUserNames()[id]);
			Assert.Equal(new[] { id }, um.GetUsers().Select(u => u.Id));
			Assert.Equal(new[] { id }, um.GetUserList().Select(u => u.Id));
		}

		[Fact]
		public void DeletedUserStaysInactive()
		{
			int id = AddUser("anna", "Secret#2024", RoleID.Level1User);
			// DeletUser is expected to deactivate the user rather than remove it: the user is
			// still found by ID and still listed.
			um.DeletUser(um.GetUser(id));
			Assert.False(um.GetUser(id).UserActive);
			Assert.False(um.GetUserList().Single().UserActive);
		}

		[Fact]
		public void ValidateUserLogsOnWithTheRightPassword()
		{
			AddUser("anna", "Secret#2024", RoleID.Administrator);
			// The name is given with a different first letter case and still logs on;
			// BusinessAPI's FindAccount compares user names ignoring case.
			User user = um.ValidateUser("Anna", "Secret#2024", true);
			Assert.Equal("anna", user.UserName);
			Assert.Equal(RoleID.Administrator, user.Role.RoleID);
		}

		[Fact]
		public void ValidateUserRefusesWrongPasswordUnknownAndInactiveUser()
		{
			int id = AddUser("anna", "Secret#2024", RoleID.Administrator);
			// The password differs only in the case of its first letter, which is enough to refuse
			// it.
			Assert.Null(um.ValidateUser("anna", "secret#2024", true));
			Assert.Null(um.ValidateUser("bert", "Secret#2024", true));
			um.DeletUser(um.GetUser(id));
			// Once deactivated, the account is refused even with the right password.
			Assert.Null(um.ValidateUser("anna", "Secret#2024", true));
		}

		/// <summary>
		/// A strong password needs at least eight characters from at least three of upper case,
		/// lower case, digits and symbols: "Abcdef1" has three classes but seven characters,
		/// "abcdefg12" nine characters but only two classes.
		/// </summary>
		[Theory]
		[InlineData("Abcdefg1", true)]
		[InlineData("abcdef1!", true)]
		[InlineData("Abcdef1", false)]
		[InlineData("abcdefg12", false)]
		[InlineData("", false)]
		[InlineData(null, false)]
		public void PasswordStrengthNeedsEightCharactersOfThreeClasses(string password, bool strong)
		{
			Assert.Equal(strong, um.IsPasswordStrong(password));
		}

		[Fact]
		public void RolesAreReadRenamedAndChecked()
		{
			UserRole level1 = um.GetUserRole(RoleID.Level1User);
			level1.RoleName = "Fitter";
			um.PutUserRoles(new[] { level1 });
			// Renaming one role keeps all three roles in RoleID order, while the default roles
			// keep their own names.
			Assert.Equal("Administrator Level1User Level2User", string.Join(" ", um.GetUserRoles().Select(r => r.RoleID)));
			Assert.Equal("Fitter", um.GetUserRoles()[1].RoleName);
			Assert.NotEqual("Fitter", um.GetDefaultUserRoles()[1].RoleName);
			int id = AddUser("anna", "Secret#2024", RoleID.Level1User);
			Assert.Equal("Fitter", um.GetUserRoleFromUserID(id).RoleName);
			// An ID that no user has gives a null role.
			Assert.Null(um.GetUserRoleFromUserID(id + 1));
			Assert.True(um.GetUserRole(RoleID.Administrator).HasRight(UserRights.UserAdministration));
			// In the default roles only Administrator holds UserAdministration.
			Assert.False(level1.HasRight(UserRights.UserAdministration));
		}

		[Fact]
		public void SingleSignOnLinksANoahAccountThenLogsOnByItsId()
		{
			int id = AddUser("anna", "Secret#2024", RoleID.Level2User);
			ValidateUserResult result;
			// No user has this key yet and no user name is given, so the logon is refused as
			// ExistsUnlinked.
			Assert.Null(um.ValidateUserSingleSignOn(new[] { "anna@clinic" }, LoginProvider.OpenID, RoleID.Administrator, null, null, out result));
			Assert.Equal(ValidateUserResult.ExistsUnlinked, result);

			// With the account's name and password the key is linked to that account and the user
			// is logged on.
			Assert.Equal(id, um.ValidateUserSingleSignOn(new[] { "anna@clinic" }, LoginProvider.OpenID, RoleID.Undefined, "anna", "Secret#2024", out result).Id);
			Assert.Equal(ValidateUserResult.ResultOK, result);

			// Now the key alone finds the user, and the Administrator role sent with it replaces
			// the stored Level2User role.
			User user = um.ValidateUserSingleSignOn(new[] { "anna@clinic" }, LoginProvider.OpenID, RoleID.Administrator, null, null, out result);
			Assert.Equal(ValidateUserResult.ResultOK, result);
			Assert.Equal(RoleID.Administrator, user.Role.RoleID);
		}

		[Fact]
		public void SingleSignOnRefusesWrongPasswordLinkedAndInactiveAccounts()
		{
			int id = AddUser("anna", "Secret#2024", RoleID.Level2User);
			um.ManageSingleSignOnID(id, new[] { "CLINIC\\anna" }, LoginProvider.ActiveDirectory, false);
			ValidateUserResult result;
			// The key finds no link, so the name and password are checked, and the wrong password
			// makes it an invalid account.
			Assert.Null(um.ValidateUserSingleSignOn(new[] { "CLINIC\\other" }, LoginProvider.ActiveDirectory, RoleID.Undefined, "anna", "wrong", out result));
			Assert.Equal(ValidateUserResult.ResultInvalidAccount, result);
			// The password is right, but the account already has an ActiveDirectory key, so
			// linking a second one is refused as ExistsLinked.
			Assert.Null(um.ValidateUserSingleSignOn(new[] { "CLINIC\\other" }, LoginProvider.ActiveDirectory, RoleID.Undefined, "anna", "Secret#2024", out result));
			Assert.Equal(ValidateUserResult.ExistsLinked, result);
			um.DeletUser(um.GetUser(id));
			// The linked key still finds the user after DeletUser, yet an inactive user is
			// expected to be refused as an invalid account.
			Assert.Null(um.ValidateUserSingleSignOn(new[] { "CLINIC\\anna" }, LoginProvider.ActiveDirectory, RoleID.Undefined, null, null, out result));
			Assert.Equal(ValidateUserResult.ResultInvalidAccount, result);
		}

		[Fact]
		public void SingleSignOnIdsAreLinkedAndUnlinked()
		{
			int id = AddUser("anna", "Secret#2024", RoleID.Level2User);
			um.ManageSingleSignOnID(id, new[] { "anna@clinic" }, LoginProvider.OpenID, false);
			um.ManageSingleSignOnID(id, new[] { "CLINIC\\anna" }, LoginProvider.ActiveDirectory, false);
			// Keys are kept per provider, so asking for OpenID gives only the OpenID key.
			Assert.Equal(new[] { "anna@clinic" }, um.GetSingleSignOnID(id, LoginProvider.OpenID));
			// Passing true removes the key, and the same user's ActiveDirectory key stays.
			um.ManageSingleSignOnID(id, new[] { "anna@clinic" }, LoginProvider.OpenID, true);
			Assert.Empty(um.GetSingleSignOnID(id, LoginProvider.OpenID));
			Assert.Equal(new[] { "CLINIC\\anna" }, um.GetSingleSignOnID(id, LoginProvider.ActiveDirectory));
		}

		[Fact]
		public void CurrentUserIsTheOneWhoLoggedOn()
		{
			UserRole role;
			// Before any logon no user is logged on, so this returns false.
			Assert.False(um.SetCurrentUserUM(out role));
			int id = AddUser("anna", "Secret#2024", RoleID.Level1User);
			um.ValidateUser("anna", "Secret#2024", true);
			Assert.True(um.SetCurrentUserUM(out role));
			// A successful ValidateUser records the user as logged on, and SetCurrentUserUM is
			// expected to make that user the API's current user and return its role.
			Assert.Equal(id, api.CurrentUser.UserID);
			Assert.Equal(RoleID.Level1User, role.RoleID);
		}

		[Fact]
		public void PasswordHistoryIsKeptAsABlob()
		{
			OldPasswordCollection collection = new OldPasswordCollection();
			collection.OldPasswords.Add(new OldPassword { Password = "Secret#2024" });
			// The history must survive a round trip through its blob form.
			Assert.Equal("Secret#2024", OldPasswordCollection.FromBlob(collection.ToBlob()).OldPasswords.Single().Password);
		}

		[Fact]
		public void PasswordHistoryRefusesAnyOtherType()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				// A BinaryFormatter blob of another type, here a list of strings, must make
				// FromBlob throw SerializationException instead of returning a collection.
				new BinaryFormatter().Serialize(stream, new List<string> { "Secret#2024" });
				Assert.Throws<SerializationException>(() => OldPasswordCollection.FromBlob(stream.ToArray()));
			}
		}
	}
}
