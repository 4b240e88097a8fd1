namespace velneNex.Umbrella.Loading
{
    /// <summary>
    /// Says how far loading and mapping go beyond an object's own values. The default schema names
    /// no related member, so converters decide for themselves what else to load.
    /// </summary>
    public class LoadSchema
    {
        private static readonly LoadSchema defaultSchema = new LoadSchema();

        public static LoadSchema Default
        {
            get { return defaultSchema; }
        }
    }

    /// <summary>
    /// A schema for one data type.
    /// </summary>
    public class LoadSchema<T> : LoadSchema
    {
        private static readonly LoadSchema<T> defaultSchema = new LoadSchema<T>();

        public static new LoadSchema<T> Default
        {
            get { return defaultSchema; }
        }
    }
}
