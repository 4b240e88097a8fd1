/*
 * Groups async commands into one observable, built over an array of the commands, that also acts
 * as an observer: each value it receives executes every grouped command, and completion is
 * ignored.
 */
using System;
using velneNex.Umbrella.Async;
using velneNex.Umbrella.Extensions;
using System.Linq;
using System.Collections.Generic;

namespace velneNex.Umbrella.Client.Commands
{
    public class AsyncCommands : AsyncObservable<object>, IObserver<object>
    {
        public AsyncCommands(IEnumerable<IAsyncCommand> commands)
            : base(commands.ToArray())
        {
            Commands = commands;
        }

        public IEnumerable<IAsyncCommand> Commands { get; private set; }

        void IObserver<object>.OnNext(object v) => Commands.ForEach(x => x.Execute());

        void IObserver<object>.OnCompleted()
        {
        }
    }
}
