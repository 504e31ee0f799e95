using System.Windows;
using System.Windows.Controls;

namespace UserManager
{
	/// <summary>
	/// Verify logon dialog; VerifyLogonWindowViewModel sets itself as its DataContext.
	/// </summary>
	public partial class VerifyLogonWindow : Window
	{
		public VerifyLogonWindow()
		{
			InitializeComponent();
		}

		private void OnPasswordChanged(object sender, RoutedEventArgs e)
		{
			((ViewModel.VerifyLogonWindowViewModel)DataContext).UserPassword = ((PasswordBox)sender).Password;
		}
	}
}
