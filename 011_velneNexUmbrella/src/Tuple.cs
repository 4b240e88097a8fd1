namespace velneNex.Umbrella
{
    /// <summary>
    /// A settable pair, filled through an object initializer.
    /// </summary>
    public class Tuple<TFirst, TSecond>
    {
        public TFirst T { get; set; }
        public TSecond U { get; set; }
    }
}
