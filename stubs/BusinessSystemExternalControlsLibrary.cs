// Stand-in for the maker's BusinessSystemExternalControlsLibrary: view-model base, command, message box and texts.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace BusinessSystemExternalControlsLibrary
{
	public class ViewModelBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	public class DelegateCommand<T> : ICommand
	{
		readonly Action<T> execute;

		public DelegateCommand(Action<T> execute)
		{
			this.execute = execute;
		}

		public event EventHandler CanExecuteChanged { add { } remove { } }

		public bool CanExecute(object parameter)
		{
			return true;
		}

		public void Execute(object parameter)
		{
			execute((T)parameter);
		}
	}
}

namespace BusinessSystemExternalControlsLibrary.Controls
{
	public static class CustomMessageBox
	{
		public static MessageBoxResult Show(string message)
		{
			return MessageBox.Show(message);
		}

		public static MessageBoxResult Show(string message, string caption, MessageBoxButton button, MessageBoxImage image)
		{
			return MessageBox.Show(message, caption, button, image);
		}
	}
}

namespace BusinessSystemExternalControlsLibrary.Implementation
{
	public static class DefaultConfigurationData
	{
		public static string GetResourceByName(string name)
		{
			return PRIVEVEX.Noah.CommonUtil.Text.Get(name);
		}
	}
}
