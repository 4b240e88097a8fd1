/*
 * Defines a switchable measuring service that times named blocks or actions and reports them.
 */
#region

using System;

#endregion

namespace velneNex.Umbrella.Services.Contract.Diagnostics
{
  public interface IPerformanceCountersService
  {
    IDisposable Measure( string name );

    void Measure( string name, Action action );

    bool IsEnabled { get; set; }

    void Reset();

    CounterReport[] GenerateReport();
  }
}
