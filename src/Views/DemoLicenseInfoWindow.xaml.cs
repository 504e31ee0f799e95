using System.Windows;

namespace UserManager.Views
{
	/// <summary>
	/// Demo licence info dialog; its DataContext is a DemoLicenseInfoWindowViewModel.
	/// </summary>
	public partial class DemoLicenseInfoWindow : Window
	{
		public DemoLicenseInfoWindow()
		{
			InitializeComponent();
		}
	}
}
