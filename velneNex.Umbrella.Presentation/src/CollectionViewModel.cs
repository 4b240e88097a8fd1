namespace velneNex.Umbrella.Presentation
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Collections.Specialized;
	using System.Linq;
	using System.Windows.Data;
	using Dependencies;

	/// <summary>
	/// Shows the source collection as items converted with to. Items added to or removed from
	/// SourceItems are converted back with from and added to or removed from the source; the view
	/// shows only the items the filter accepts. A change of the source reloads the items.
	/// </summary>
	public class CollectionViewModel<TFrom, TTo> : ViewModel, ICollectionViewModel<TTo>
	{
		private readonly IDependency<ICollection<TFrom>> source;
		private readonly IDependency<Func<TTo, bool>> filter;
		private readonly Func<TFrom, TTo> to;
		private readonly Func<TTo, TFrom> from;
		private readonly ObservableCollection<TTo> items = new ObservableCollection<TTo>();
		private readonly Dependency itemsDependency = new Dependency();
		private ICollection<TFrom> loadedSource;
		private CollectionViewSource collectionViewSource;
		private IDependency<bool> hasCurrent;
		private bool loading;

		public CollectionViewModel(
			IDependency<ICollection<TFrom>> source,
			IDependency<Func<TTo, bool>> filter,
			Func<TFrom, TTo> to,
			Func<TTo, TFrom> from)
		{
			this.source = source;
			this.filter = filter;
			this.to = to;
			this.from = from;

			source.PropertyChanged += (s, e) => Load();

			// Without a filter every item is shown.
			if (filter != null)
			{
				filter.PropertyChanged += (s, e) => RefreshFilter();
			}

			items.CollectionChanged += OnItemsChanged;

			Load();
		}

		public CollectionViewSource Source
		{
			get
			{
				return Lazy.Get(ref collectionViewSource, () =>
				{
					var viewSource = new CollectionViewSource { Source = items };
					viewSource.Filter += (s, e) => e.Accepted = Accepts((TTo)e.Item);
					viewSource.View.CurrentChanged += (s, e) => OnPropertyChanged(() => Current);
					return viewSource;
				});
			}
		}

		public IDependency ItemsDependency
		{
			get { return itemsDependency; }
		}

		public ICollection<TTo> SourceItems
		{
			get { return items; }
		}

		public IEnumerable<TTo> FilteredItems
		{
			get { return items.Where(Accepts).ToArray(); }
		}

		public TTo Current
		{
			get
			{
				var current = Source.View.CurrentItem;
				return current is TTo ? (TTo)current : default(TTo);
			}
			set
			{
				Source.View.MoveCurrentTo(value);
			}
		}

		object ICollectionViewModel.Current
		{
			get { return Current; }
			set { Current = (TTo)value; }
		}

		public IDependency<bool> HasCurrent
		{
			get { return Lazy.Get(ref hasCurrent, () => new ValueDependency<bool>(() => Current != null, this)); }
		}

		/// <summary>
		/// Reloads the items from the source.
		/// </summary>
		public override void Invalidate()
		{
			Load();
			base.Invalidate();
		}

		private bool Accepts(TTo item)
		{
			var predicate = filter == null ? null : filter.Value;
			return predicate == null || predicate(item);
		}

		private void Load()
		{
			loading = true;
			try
			{
				items.Clear();
				loadedSource = source.Value;

				if (loadedSource != null)
				{
					foreach (var item in loadedSource)
					{
						items.Add(to(item));
					}
				}
			}
			finally
			{
				loading = false;
			}

			OnItemsChanged();
		}

		private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Changes made while loading come from the source and go no further.
			if (loading || loadedSource == null)
			{
				return;
			}

			if (e.OldItems != null)
			{
				foreach (TTo item in e.OldItems)
				{
					loadedSource.Remove(from(item));
				}
			}

			if (e.NewItems != null)
			{
				foreach (TTo item in e.NewItems)
				{
					loadedSource.Add(from(item));
				}
			}

			OnItemsChanged();
		}

		private void OnItemsChanged()
		{
			itemsDependency.Invalidate();
			OnPropertyChanged(() => FilteredItems);
		}

		private void RefreshFilter()
		{
			if (collectionViewSource != null)
			{
				collectionViewSource.View.Refresh();
			}

			OnPropertyChanged(() => FilteredItems);
		}
	}
}
