/*
 * Reads settings by key as observables and writes them asynchronously. A default can be supplied
 * directly or as an asynchronous value.
 */
#region

using System;
using System.Reactive;

#endregion

namespace velneNex.Umbrella.Services.Contract.Settings
{
  public interface ISettingsService< TKey >
  {
    IObservable< TValue > GetValue< TValue >( TKey key, Func< TValue > defaultSelector = null );

    IObservable< TValue > GetValue< TValue >( TKey key, Func< IAsyncValue< TValue > > defaultSelector );

    IAsyncValue< Unit > SetValue< TValue >( TKey key, TValue value );
  }
}
