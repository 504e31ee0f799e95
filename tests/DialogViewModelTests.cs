using System.IO;
using PRIVEVEX.Noah.CommonUtil;
using UserManager.ViewModel;
using Xunit;

namespace UserManagerTests
{
	public class DialogViewModelTests
	{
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
			Assert.True(File.Exists(Util.GetNoahLicenseUpgradePath()));
			new DemoLicenseInfoWindowViewModel().RegisterCommand.Execute(null);
		}
	}
}
