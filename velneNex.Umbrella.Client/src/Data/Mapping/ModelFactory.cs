using System;
using Unity;
using velneNex.Umbrella.Entities;

namespace velneNex.Umbrella.Client.Data.Mapping
{
    public class ModelFactory : Injectable, IModelFactory
    {
        public object New(Type modelType)
        {
            // Every resolved type is returned, but only Entity instances are built up and tracked.
            var model = ServiceLocator.GetInstance(modelType);
            var entity = model as Entity;

            if (entity != null)
            {
                // Injects dependencies into the resolved instance.
                Container.BuildUp(model);

                var tracker = ServiceLocator.GetInstance<IChangeTracker>();

                if (tracker != null)
                {
                    tracker.Track(model);
                }
            }

            return model;
        }

        public T New<T>()
        {
            // Throws InvalidCastException if the resolved object is not a T.
            return (T) New(typeof(T));
        }
    }
}
