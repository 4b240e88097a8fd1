/*
 * Gives static access to a global performance counter service that can be replaced. Every Measure
 * overload measures only when Service is set and enabled, and otherwise the work runs unmeasured.
 * Setting IsEnabled needs a Service.
 */
#region

using System;
using velneNex.Umbrella.Services.Contract.Diagnostics;

#endregion

namespace velneNex.Umbrella.Services.Diagnostics
{
  public static class Performance
  {
    public static IPerformanceCountersService Service { get; set; }

    public static IDisposable Measure( string name )
    {
      if ( Service != null && Service.IsEnabled )
        return Service.Measure( name );

      // A null result is harmless in a using statement, so callers can wrap code either way.
      return null;
    }

    public static void Measure( string name, Action action )
    {
      if ( Service != null && Service.IsEnabled )
      {
        Service.Measure( name, action );
      }
      else
      {
        action();
      }
    }

    public static T Measure< T >( string name, Func< T > action )
    {
      if ( Service != null && Service.IsEnabled )
      {
        var result = default( T );
        // The service only takes an Action, so the result is captured in a local through the
        // closure and returned after the measure completes.
        Service.Measure( name, () => result = action() );
        return result;
      }

      return action();
    }

    public static bool IsEnabled
    {
      get { return Service != null && Service.IsEnabled; }
      set
      {
        // Enabling or disabling with no Service set throws, while reading IsEnabled then just
        // returns false.
        if ( Service == null )
          throw new InvalidOperationException( "Service is null, cannot be set to Enabled." );

        Service.IsEnabled = value;
      }
    }
  }
}
