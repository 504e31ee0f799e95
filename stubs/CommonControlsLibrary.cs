// Stand-in for the maker's CommonControlsLibrary: an observable collection whose changes are made under a lock.
using System.Collections.ObjectModel;

namespace CommonControlsLibrary
{
	public class ThreadSafeObservableCollection<T> : ObservableCollection<T>
	{
		readonly object sync = new object();

		protected override void InsertItem(int index, T item) { lock (sync) base.InsertItem(index, item); }

		protected override void RemoveItem(int index) { lock (sync) base.RemoveItem(index); }

		protected override void SetItem(int index, T item) { lock (sync) base.SetItem(index, item); }

		protected override void ClearItems() { lock (sync) base.ClearItems(); }
	}
}
