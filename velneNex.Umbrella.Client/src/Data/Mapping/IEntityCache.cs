/*
 * Exposes cached entities as a mutable dictionary keyed by Guid, read and written through
 * directly.
 */
using System;
using System.Reactive;
using velneNex.Umbrella.Entities;
using velneNex.Umbrella.Data.Contract;
using velneNex.Umbrella.Client.Commands;
using System.Collections.Generic;

namespace velneNex.Umbrella.Client.Data.Mapping
{
    public interface IEntityCache
    {
        IDictionary<Guid, Entity> Items { get; }
    }
}
