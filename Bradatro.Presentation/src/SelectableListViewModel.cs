using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reflection;
using System.Windows.Input;
using velneNex.Umbrella;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Presentation.Light;

namespace Bradatro.Presentation
{
	/// <summary>
	/// View Model for handling a list of selectable items.
	/// </summary>
	/// <typeparam name="T">Type of item in the selectable item list</typeparam>
	public class SelectableListViewModel<T> : ViewModelBase, IEnumerable<T>
	{
		private static ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private readonly IEnumerable<T> _items;
		private readonly Func<T, IAsyncValue<Unit>> _selectValue;

		/// <summary>
		/// Constructs a new <see cref="SelectableListViewModel{T}" />
		/// </summary>
		/// <param name="items">The <see cref="IEnumerable{T}" /> of items that will be wrapped by this viewmodel</param>
		/// <param name="selectValue">A method to perform on item selection</param>
		public SelectableListViewModel(IEnumerable<T> items, Func<T, IAsyncValue<Unit>> selectValue)
		{
			// Items are kept as given, and enumeration goes straight to this sequence, so later
			// changes to it show through.
			_items = items;
			_selectValue = selectValue;
		}

		public T SelectedItem
		{
			// Holds default(T) until an item has been selected.
			get { return GetValue<T>("SelectedItem"); }
			set { SetValue("SelectedItem", value); }
		}

		public ICommand Select
		{
			get
			{
				// The selection callback runs only after the select action produces a value, so
				// SelectedItem is not set when the action fails; failures are logged instead.
				return this.CommandProvider().GetAsync<T, T>("Select", builder => builder
																					.Execute(t => _selectValue(t).Select(_ =>t).AsAsyncValue())
																					.Callback(t => SelectedItem = t)
																					.Error(e=> _log.Error("Failed to select item", e)));
			}
		}

		public IEnumerator<T> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
