using System;
using System.Linq.Expressions;
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Commands;

namespace velneNex.Umbrella.Client.Commands
{
    /// <summary>
    /// Commands are cached per selector expression, so the builder action runs only when nothing is
    /// cached yet.
    /// </summary>
    public interface ICommandProvider
    {
        /// <summary>
        /// Set an anonymous ICommand expression.  When the ICommand is retrieved, it will check the cache for an instantiated ICommand, and return that.
        /// </summary>
        ICommand Get(Expression<Func<ICommand>> selector, Action<ICommandBuilder> builder);

        /// <summary>
        /// Set an anonymous IAsyncCommand expression.  When the IAsyncCommand is retrieved, it will check the cache for an instantiated IAsyncCommand, and return that.
        /// </summary>
        IAsyncCommand<T> Get<T>(Expression<Func<IAsyncCommand>> selector, Action<IAsyncCommandBuilder<T>> builder); 

        /// <summary>
        /// onCreated lets the caller register child commands when the composite is first created.
        /// </summary>
        CompositeCommand GetCompositeCommand(Expression<Func<ICommand>> selector, Action<CompositeCommand> onCreated);
    }
}
