/*
 * Code-behind of the add single-sign-on user dialog that pushes both PasswordBox texts into the
 * view model on every change, since PasswordBox.Password cannot be data-bound.
 */
using System.Windows;
using System.Windows.Controls;
using UserManager.ViewModel;

namespace UserManager.Views
{
	/// <summary>
	/// Add a single-sign-on user dialog; its DataContext is a SingleSignOnAddUserWindowViewModel.
	/// </summary>
	public partial class SingleSignOnAddUserWindow : Window
	{
		public SingleSignOnAddUserWindow()
		{
			InitializeComponent();
		}

		/// <summary>
		/// DataContext must already be a SingleSignOnAddUserWindowViewModel here, or the cast
		/// throws.
		/// </summary>
		private void OnPasswordChanged(object sender, RoutedEventArgs e)
		{
			((SingleSignOnAddUserWindowViewModel)DataContext).UserPassword = ((PasswordBox)sender).Password;
		}

		private void OnConfirmPasswordChanged(object sender, RoutedEventArgs e)
		{
			((SingleSignOnAddUserWindowViewModel)DataContext).UserConfirmPassword = ((PasswordBox)sender).Password;
		}
	}
}
