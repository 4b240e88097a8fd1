/*
 * Creates Context instances for an optional isolation level, with registrable configuration types
 * and a settable connection factory.
 */
using System;
using System.Data;
using System.Data.Entity;

namespace ApplicationFramework.DAL
{
    public interface IContextFactory
    {
        void RegisterConfiguration(Type type);

        Context Create(IsolationLevel? isolationLevel);

        IConnectionFactory ConnectionFactory { get; set; }
    }
}
