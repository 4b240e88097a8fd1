namespace velneNex.Umbrella
{
    /// <summary>
    /// A settable pair, filled through an object initializer.
    /// </summary>
    public class Tuple<TFirst, TSecond>
    {
        public TFirst First { get; set; }
        public TSecond Second { get; set; }
    }
}
