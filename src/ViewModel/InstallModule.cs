/*
 * Holds one row of a module list: name, version, selected action index and action text. Each
 * setter raises a change notification even when the value is unchanged.
 */
using System;

namespace UserManager.ViewModel
{
	public class InstallModule : BusinessSystemExternalControlsLibrary.ViewModelBase
	{
		int _actionSelectedIndex;
		/// <summary>
		/// Assigned directly, so the default bypasses the colon-splitting setter.
		/// </summary>
		string _updateAction = "Install";
		string _moduleName;
		string _version;

		public string ModuleName
		{
			get { return _moduleName; }
			set
			{
				_moduleName = value;
				OnPropertyChanged("ModuleName");
			}
		}

		public string Version
		{
			get { return _version; }
			set
			{
				_version = value;
				OnPropertyChanged("Version");
			}
		}

		public int actionSelectedIndex
		{
			get { return _actionSelectedIndex; }
			set
			{
				_actionSelectedIndex = value;
				OnPropertyChanged("ActionSelectedIndex");
			}
		}

		/// <summary>
		/// The OK check in ModulesToDownloadViewModel compares this text with "Cancel".
		/// </summary>
		public string UpdateAction
		{
			get { return _updateAction; }
			set
			{
				// Keeps the trimmed text after the first colon, for example "Action: Cancel"
				// becomes "Cancel" and "a: b: c" becomes "b". A value without a colon throws
				// IndexOutOfRangeException.
				_updateAction = value.Split(':')[1].Trim();
				OnPropertyChanged("UpdateAction");
			}
		}
	}
}
