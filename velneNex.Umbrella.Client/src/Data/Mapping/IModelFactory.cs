/*
 * Creates model instances from either a runtime Type or a type parameter.
 */
using System;
using velneNex.Umbrella.Entities;

namespace velneNex.Umbrella.Client.Data.Mapping
{
    public interface IModelFactory
    {
        object New(Type modelType);
        T New<T>();
    }
}
