using System.Windows;

namespace UserManager.Views
{
	/// <summary>
	/// Modules to download dialog; its DataContext is a ModulesToDownloadViewModel.
	/// </summary>
	public partial class ModulesToDownloadWindow : Window
	{
		public ModulesToDownloadWindow()
		{
			InitializeComponent();
		}
	}
}
