/*
 * Builds typed component wrappers from any ComponentData, copying its status and reading its
 * member named Value by name.
 */
using System.Runtime.Serialization;

namespace velneNex.Umbrella.Data.Contract
{
    [DataContract]
    public class ComponentData<TData> : ComponentData
    {
        public static ComponentData<TData> From(object data)
        {
            var componentData = data as ComponentData;

            // Anything that is not a ComponentData, including null, yields null instead of a
            // wrapper.
            if (componentData == null)
            {
                return null;
            }

            return new ComponentData<TData>
                   {
                       Status = componentData.Status,
                       Value = GetValue<TData>(data)
                   };
        }

        [DataMember(EmitDefaultValue = false)]
        public TData Value { get; set; }
    }
}
