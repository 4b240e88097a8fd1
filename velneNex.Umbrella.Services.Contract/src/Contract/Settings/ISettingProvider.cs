/*
 * Reads and writes named settings of any type asynchronously.
 */
#region

using System.Reactive;

#endregion

namespace velneNex.Umbrella.Services.Contract.Settings
{
  public interface ISettingProvider
  {
    IAsyncValue< T > GetValue< T >( string name );

    IAsyncValue< Unit > SetValue< T >( string name, T value );
  }
}
