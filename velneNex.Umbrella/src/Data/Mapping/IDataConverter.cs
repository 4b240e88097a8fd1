using velneNex.Umbrella.Loading;

namespace velneNex.Umbrella.Data.Mapping
{
    /// <summary>
    /// Maps the values of an object to its data object and back.
    /// </summary>
    public interface IDataConverter
    {
        TData ToData<TComponent, TData>(TComponent component, LoadSchema schema);

        void ToComponent<TComponent, TData>(TComponent component, TData data);
    }
}
