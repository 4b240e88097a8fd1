/*
 * Reads the member named Key from any object as an EntityKeyData.
 */
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Data.Contract
{
    public static class EntityData
    {
        public static EntityKeyData GetKey(object data)
        {
            return data.Reflection().Get<EntityKeyData>("Key");
        }
    }
}
