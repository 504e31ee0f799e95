/*
 * Exercises the dialog view models without showing a window: the action text of a module to
 * install, the licence register command, the map-user text, and when the add-user dialog enables
 * OK.
 */
using System.IO;
using NoahSystemCS_SharedLib;
using Privevex.Noah.BusinessAPI;
using PRIVEVEX.Noah.CommonUtil;
using UserManager.ViewModel;
using Xunit;

namespace UserManagerTests
{
	public class DialogViewModelTests
	{
		/// <summary>
		/// The action is expected to be the text after the colon and space of a ComboBoxItem's
		/// string form, so "…ComboBoxItem: Install" gives "Install".
		/// </summary>
		[Theory]
		[InlineData("System.Windows.Controls.ComboBoxItem: Cancel", "Cancel")]
		[InlineData("System.Windows.Controls.ComboBoxItem: Install", "Install")]
		public void ModuleActionIsTheChoosersText(string chosen, string action)
		{
			InstallModule module = new InstallModule { UpdateAction = chosen };
			Assert.Equal(action, module.UpdateAction);
		}

		[Fact]
		public void RegisterStartsTheLicenceUpgradeProgram()
		{
			// The licence upgrade program must sit beside the test binaries, and the test passes
			// when Execute returns without throwing.
			Assert.True(File.Exists(Util.GetNoahLicenseUpgradePath()));
			new DemoLicenseInfoWindowViewModel().RegisterCommand.Execute(null);
		}

		[Fact]
		public void MapUserDialogShowsTheTextOfTheProvider()
		{
			Assert.StartsWith("The login options have changed to OpenID.", new SingleSignOnMapUserWindowViewModel(LoginProvider.OpenID).Text);
		}

		[Fact]
		public void AddUserDialogEnablesOkOnlyWhenEveryFieldIsFilled()
		{
			SingleSignOnAddUserWindowViewModel vm = new SingleSignOnAddUserWindowViewModel(new UserManager.UserManager(new BusinessAPI()), LoginProvider.OpenID, new[] { "anna@clinic" }, RoleID.Level1User)
			{
				UserName = "anna", UserFullName = "Anna Berg", UserInitials = "AB", UserPassword = "Audio#2024", UserConfirmPassword = "Audio#2024"
			};
			Assert.True(vm.IsOkEnabled);
			// Clearing any one field, here the initials, is expected to turn OK off again.
			vm.UserInitials = "";
			Assert.False(vm.IsOkEnabled);
		}
	}
}
