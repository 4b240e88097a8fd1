/*
 * Names the three states a gate can report, stored as a byte: closed, opened and destroyed.
 */
namespace velneNex.Umbrella.Presentation
{
    public enum GateStatus : byte
    {
        Closed = 0,
        Opened = 1,
        Destroyed = 255
    }
}
