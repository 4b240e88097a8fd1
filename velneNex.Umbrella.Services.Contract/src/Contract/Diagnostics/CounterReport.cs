/*
 * Holds one named counter's details and its main-thread ratio.
 */
namespace velneNex.Umbrella.Services.Contract.Diagnostics
{
  public class CounterReport
  {
    public string Name { get; set; }

    public string Details { get; set; }

    public double MainThreadRatio { get; set; }
  }
}
