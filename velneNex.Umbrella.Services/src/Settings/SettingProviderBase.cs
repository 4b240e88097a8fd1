/*
 * Wraps subclass-supplied raw setting reads and writes as asynchronous values run on the given
 * scheduler; a missing setting yields an empty completion, and each completed write signals a
 * dirty subject that disposal releases along with the composite.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Patterns;
using velneNex.Umbrella.Services.Contract.Persistence;
using velneNex.Umbrella.Services.Contract.Settings;

namespace velneNex.Umbrella.Services.Settings
{
	public abstract class SettingProviderBase : ISettingProvider
	{
		private readonly IIsolatedStorageService _isoStore;
		private readonly IScheduler _accessScheduler;
		private readonly object _storageLock = new object();

		protected readonly CompositeDisposable _disposables = new CompositeDisposable();
		protected readonly Subject<Unit> _dirtySubject = new Subject<Unit>();

		/// <summary>
		/// Returns false when the name has no stored value, and GetValue then completes without a
		/// value.
		/// </summary>
		protected abstract bool InternalGetValue<T>( string name, out T value );
		protected abstract void InternalSetValue<T>( string name, T value );
		
		public SettingProviderBase( IScheduler accessScheduler )
		{
			_accessScheduler = accessScheduler;

			_dirtySubject
				.DisposeWith( _disposables );
		}

		public IAsyncValue<T> GetValue<T>( string name )
		{
			var work = AsyncValue.DeferredStart( () =>
			{
				object value;

				// T is inferred as object here, so the cast to T throws InvalidCastException if
				// the stored value has another type.
				if( InternalGetValue( name, out value ) )
				{
					return Notification.CreateOnNext( (T)value );
				}
				else
				{
					return Notification.CreateOnCompleted<T>();
				}
			},
			_accessScheduler );

			return work.AsAsyncValue();
		}

		public IAsyncValue<Unit> SetValue<T>( string name, T value )
		{
			var work = AsyncValue.DeferredStart( () =>
			{
				InternalSetValue( name, value );

				// Raised only after InternalSetValue returns, so a write that throws signals
				// nothing.
				_dirtySubject.OnNext( Unit.Default );
			},
			_accessScheduler );

			return work;
		}

		public void Dispose()
		{
			GC.SuppressFinalize( this );
			Dispose( true );
		}

		~SettingProviderBase()
		{
			Dispose( false );
		}

		/// <summary>
		/// Called from both Dispose and the finalizer, and disposes the composite whatever
		/// disposing is.
		/// </summary>
		protected virtual void Dispose( bool disposing )
		{
			_disposables.Dispose();
		}
	}
}
