using System.Windows;

namespace UserManager.Views
{
	/// <summary>
	/// Map a single-sign-on user dialog; its DataContext is a SingleSignOnMapUserWindowViewModel.
	/// </summary>
	public partial class SingleSignOnMapUserWindow : Window
	{
		public SingleSignOnMapUserWindow()
		{
			InitializeComponent();
		}
	}
}
