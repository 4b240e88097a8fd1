/*
 * Contract for looking up WCF endpoint addresses and bindings per service contract type, once that
 * type has been registered as secured or not.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace velneNex.Umbrella.Client.Services
{
    public interface IServiceRegistry
    {
        void Invalidate();
        void Register<T>(Boolean secured);
        void Register(Type type, Boolean secured);

        EndpointAddress GetAddress<T>();
        System.ServiceModel.Channels.Binding GetBinding<T>();
    }
}
