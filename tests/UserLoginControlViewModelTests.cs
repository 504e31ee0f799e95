/*
 * Checks how logon roles are found: the Windows identity's role from configured groups, an OpenID
 * claim matched against those groups, and the choice of the higher of two roles. The Active
 * Directory tests run the real GetActiveDirectoryUser on the account running the tests, so they
 * need that account and the id command.
 */
using System;
using System.Diagnostics;
using NoahSystemCS_SharedLib;
using UserManager;
using UserManager.ViewModel;
using Xunit;

namespace UserManagerTests
{
	// Under Mono the Unix account that runs the tests, and its groups, play the directory's user.
	public class UserLoginControlViewModelTests
	{
		/// <summary>
		/// Runs "id -gn" and returns the name of the account's primary group, a group the account
		/// is certain to be in.
		/// </summary>
		static string AccountGroup()
		{
			using (Process id = Process.Start(new ProcessStartInfo("id", "-gn") { UseShellExecute = false, RedirectStandardOutput = true }))
			{
				return id.StandardOutput.ReadToEnd().Trim();
			}
		}

		[Fact]
		public void ActiveDirectoryUserInTheAdministratorGroupIsAdministrator()
		{
			string[] principalValues;
			RoleID role;
			string group = AccountGroup();
			// The same group is set for Administrator and Level2User, and HighestConfiguredRole
			// tests Administrator first, so the expected role is Administrator.
			LoginSystemInf inf = new LoginSystemInf { RoleOrGroupAdministrator = group, RoleOrGroupLevel2User = group };
			Assert.True(UserLoginControlViewModel.GetActiveDirectoryUser(out principalValues, out role, inf, null));
			// principalValues[0] is identity.Name, which can carry a domain or machine prefix
			// before the user name, hence EndsWith rather than Equal.
			Assert.EndsWith(Environment.UserName, principalValues[0]);
			Assert.Equal(RoleID.Administrator, role);
		}

		[Fact]
		public void ActiveDirectoryUserInNoConfiguredGroupIsUndefined()
		{
			string[] principalValues;
			RoleID role;
			// The empty Administrator and Level2User groups are skipped and the account is not in
			// the one configured group, so no role matches and the role falls back to Undefined
			// while the call still returns true.
			LoginSystemInf inf = new LoginSystemInf { RoleOrGroupLevel1User = "no-such-noah-group" };
			Assert.True(UserLoginControlViewModel.GetActiveDirectoryUser(out principalValues, out role, inf));
			Assert.Equal(RoleID.Undefined, role);
		}

		[Fact]
		public void OpenIDClaimMatchesTheConfiguredGroup()
		{
			LoginSystemInf inf = new LoginSystemInf { RoleOrGroupAdministrator = "3F2504E0-4F89-11D3-9A0C-0305E82C3301", RoleOrGroupLevel1User = "Fitters" };
			RoleID? match;
			// Braces, case and outer spaces are dropped from both sides before the EndsWith test,
			// so the claim matches the Administrator GUID; Administrator ranks 3 against
			// Level1User's 2 and wins.
			Assert.Equal(RoleID.Administrator, UserLoginControlViewModel.GetProviderType(inf, " {3f2504e0-4f89-11d3-9a0c-0305e82c3301} ", RoleID.Level1User, out match));
			Assert.Equal(RoleID.Administrator, match);
			// The claim ends with neither configured group, so match stays null and the current
			// role comes back unchanged.
			Assert.Equal(RoleID.Level2User, UserLoginControlViewModel.GetProviderType(inf, "Receptionists", RoleID.Level2User, out match));
			Assert.Null(match);
		}

		[Fact]
		public void ProviderTypeIsTheHigherRole()
		{
			Assert.Equal(RoleID.Administrator, UserLoginControlViewModel.DetermineProviderType(RoleID.Level1User, RoleID.Administrator));
			Assert.Equal(RoleID.Level1User, UserLoginControlViewModel.DetermineProviderType(RoleID.Level1User, RoleID.Level2User));
			// Undefined ranks 0, below Level2User's 1, so the current role is kept.
			Assert.Equal(RoleID.Level2User, UserLoginControlViewModel.DetermineProviderType(RoleID.Undefined, RoleID.Level2User));
		}
	}
}
