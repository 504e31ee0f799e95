/*
 * Code-behind of the change password dialog that copies each PasswordBox's text into the view
 * model on every change, since PasswordBox.Password cannot be data-bound.
 */
using System.Windows;
using System.Windows.Controls;
using UserManager.ViewModel;

namespace UserManager.Views
{
	/// <summary>
	/// Change password dialog; its DataContext is a ChangePasswordWindowViewModel.
	/// </summary>
	public partial class ChangePasswordWindow : Window
	{
		public ChangePasswordWindow()
		{
			InitializeComponent();
		}

		/// <summary>
		/// DataContext must already be a ChangePasswordWindowViewModel when this fires, or the cast
		/// throws.
		/// </summary>
		private void OnNewPasswordChanged(object sender, RoutedEventArgs e)
		{
			((ChangePasswordWindowViewModel)DataContext).NewPassword = ((PasswordBox)sender).Password;
		}

		private void OnConfirmNewPasswordChanged(object sender, RoutedEventArgs e)
		{
			((ChangePasswordWindowViewModel)DataContext).ConfirmNewPassword = ((PasswordBox)sender).Password;
		}
	}
}
