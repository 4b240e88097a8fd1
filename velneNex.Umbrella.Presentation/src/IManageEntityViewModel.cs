/*
 * Declares a view model over a single Entity with a Guid id. It exposes that entity's unit of
 * work, a change tracker, and asynchronous Load and Save commands.
 */
using System;
using velneNex.Umbrella.Client;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Client.Data.Mapping;
using velneNex.Umbrella.Context;
using velneNex.Umbrella.Entities;

namespace velneNex.Umbrella.Presentation
{
    public interface IManageEntityViewModel : IViewModel, IContextProvider
    {
        Guid Id { get; set; }

        Entity Entity { get; set; }

        IUnitOfWork UnitOfWork { get; }

        IChangeTracker ChangeTracker { get; }

        IAsyncCommand Load { get; }

        IAsyncCommand Save { get; }
    }
}
