/*
 * Fills an observable list from the result of an async command. Initialize subscribes to the
 * command, maps each returned record with To, appends it to Items and then marks the list as
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Data.Contract;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Presentation
{
	public class AsyncListViewModel<TModel, TData> :
		ViewModel
		where TData : ComponentData
	{
		private ObservableCollection<TModel> items =
			new ObservableCollection<TModel>();
		private bool isLoaded;
		
		public AsyncListViewModel(
			Func<TData, TModel> to)
		{
			To = to;
		}

		public Func<TData, TModel> To { get; private set; }

		public void Initialize(IAsyncCommand<TData[]> command)
		{
			// Records are appended, not replaced, so each completed run adds to what earlier runs
			// loaded; the second callback only raises change notifications for Items and IsLoaded.
			command.Subscribe(data =>
			{
				items.AddRange(
						((TData[])data).Select(To));
				isLoaded = true;
				OnPropertyChanged(() => IsLoaded);
			},
			_ =>
			{
				OnPropertyChanged(() => Items);
				OnPropertyChanged(() => IsLoaded);
			});
		}

		public bool IsLoaded { get { return isLoaded; } }
		public ObservableCollection<TModel> Items { get { return items; } }
	}
}
