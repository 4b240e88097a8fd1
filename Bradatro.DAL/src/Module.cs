/*
 * Wires the data layer into a Unity container. Both initializers build a ContextFactory whose
 * connections come from the "ConnectionString" configuration entry, with SQL Server Compact files
 * redirected under the application data folder. Each registers this assembly's four mappings
 * followed by other modules' types, then registers the factory and a container-lifetime
 * UnitOfWorkFactory using ReadCommitted. The core setup uses the named "authentication"
 * registrations and a Bradatro folder. A child setup uses unnamed registrations and a
 * Bradatro\<childContainerId> folder, giving each child its own database file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using ApplicationFramework.DAL;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Unity;

namespace Bradatro.DAL
{
    public class Module
    {
        public static void InitializeCore( IUnityContainer container, IEnumerable<Type> otherModulesConfigurations )
        {
            // Context factory
            var contextFactory =  new ContextFactory( 
                new NullableUnityServiceLocator( container ),
                new ConfigurationConnectionFactory( "ConnectionString" ).SqlCeToApplicationData( Constants.ApplicationName )
            );

            // Configuration registration
            contextFactory.RegisterConfiguration<Configurations.EncryptedBradatroLoginConfiguration>();
            contextFactory.RegisterConfiguration<Configurations.SynchronizedPathConfiguration>();
            contextFactory.RegisterConfiguration<Configurations.ApplicationSettingConfiguration>();
            contextFactory.RegisterConfiguration<Configurations.SynchronizedFileConfiguration>();
            // Other modules' mappings are added after the built-in ones, into the same factory and
            // so the same database.
            otherModulesConfigurations.ForEach( contextFactory.RegisterConfiguration );

            // Registered under a name, so only resolutions that ask for "authentication" get this
            // factory; an unnamed IContextFactory request does not.
            container.RegisterInstance<IContextFactory>( Constants.AuthenticationDatabase, contextFactory, new ContainerControlledLifetimeManager() );
            // InjectionConstructor pins this exact contextFactory and ReadCommitted into the
            // constructor instead of letting Unity resolve them. The lifetime manager makes the
            // container reuse one UnitOfWorkFactory.
            container.RegisterType<IUnitOfWorkFactory, UnitOfWorkFactory>(
                Constants.AuthenticationDatabase,
                new ContainerControlledLifetimeManager(),
                 new InjectionConstructor( new NullableUnityServiceLocator( container ), contextFactory, new InjectionParameter<IsolationLevel>( IsolationLevel.ReadCommitted ) )
            );
        }

        /// <summary>
        /// childContainerId becomes a folder under Bradatro, so it must be a valid path segment. A
        /// rooted value would make Path.Combine discard the Bradatro part.
        /// </summary>
        public static void InitializeChild( IUnityContainer container, string childContainerId, IEnumerable<Type> otherModulesConfigurations )
        {
            // Context factory
            var contextFactory = new ContextFactory(
                new NullableUnityServiceLocator( container ),
                new ConfigurationConnectionFactory( "ConnectionString" ).SqlCeToApplicationData( Path.Combine( Constants.ApplicationName, childContainerId ) )
            );

            // Configuration registration
            contextFactory.RegisterConfiguration<Configurations.EncryptedBradatroLoginConfiguration>();
            contextFactory.RegisterConfiguration<Configurations.SynchronizedPathConfiguration>();
            contextFactory.RegisterConfiguration<Configurations.ApplicationSettingConfiguration>();
            contextFactory.RegisterConfiguration<Configurations.SynchronizedFileConfiguration>();
            otherModulesConfigurations.ForEach( contextFactory.RegisterConfiguration );

            // Unnamed here, so plain IContextFactory and IUnitOfWorkFactory resolutions from this
            // container reach the child's own database.
            container.RegisterInstance<IContextFactory>( contextFactory, new ContainerControlledLifetimeManager() );
            container.RegisterType<IUnitOfWorkFactory, UnitOfWorkFactory>(
                new ContainerControlledLifetimeManager(),
                 new InjectionConstructor( new NullableUnityServiceLocator( container ), contextFactory, new InjectionParameter<IsolationLevel>( IsolationLevel.ReadCommitted ) )
            );
        }
    }
}
