/*
 * Event arguments that carry one settable value of any type.
 */
namespace velneNex.Umbrella.Events
{
    public class EventArgs<T> : System.EventArgs
    {
        public T Value { get; set; }
    }
}
