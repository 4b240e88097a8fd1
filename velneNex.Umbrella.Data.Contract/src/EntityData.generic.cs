/*
 * Converts any ComponentData into a typed entity wrapper, reusing ComponentData<TData>.From for
 * status and value and adding the key read by name.
 */
using System.Runtime.Serialization;

namespace velneNex.Umbrella.Data.Contract
{
    [DataContract]
    public class EntityData<TData> : ComponentData<TData>
    {
        [DataMember(EmitDefaultValue = false)]
        public EntityKeyData Key { get; set; }
        
        public static new EntityData<TData> From(object data)
        {
            var componentData = ComponentData<TData>.From(data);
            
            // Input that is not a component, including null, stops here before the key is read.
            if (componentData == null)
            {
                return null;
            }
            
            return new EntityData<TData>
            {
                Key = EntityData.GetKey(data),
                Status = componentData.Status,
                Value = componentData.Value
            };
        }
    }
}
