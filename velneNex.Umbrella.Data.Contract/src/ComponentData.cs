using System.Runtime.Serialization;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Data.Contract
{
    [DataContract]
    public class ComponentData
    {
        public static TData GetValue<TData>(object componentData)
        {
            // Reads the "Value" member through the reflection extension, so any object exposing
            // that member works, not only ComponentData<TData>.
            return componentData.Reflection().Get<TData>("Value");
        }

        public TData GetValue<TData>()
        {
            return GetValue<TData>(this);
        }

        /// <summary>
        /// The key of entity data; a plain component has none to give.
        /// </summary>
        public EntityKeyData GetKey()
        {
            return EntityData.GetKey(this);
        }
        
        [DataMember(EmitDefaultValue = false)]
        public DataStatus Status { get; set; }
    }
}
