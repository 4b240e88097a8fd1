using velneNex.Umbrella.Data.Contract;
using velneNex.Umbrella.Loading;

namespace velneNex.Umbrella.Data.Mapping
{
    /// <summary>
    /// Converts a component to data carrying its status, and back.
    /// </summary>
    public interface IComponentDataConverter
    {
        ComponentData<TData> ToData<TComponent, TData>(TComponent component, LoadSchema schema);

        TComponent ToComponent<TComponent, TData>(ComponentData<TData> data);
    }
}
