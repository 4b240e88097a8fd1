/*
 * Lets a plain result callback be registered on an async command builder by wrapping it in an
 * observer that ignores errors and completion.
 */
using System;
using velneNex.Umbrella.Async;

namespace velneNex.Umbrella.Client.Commands
{
    public static class AsyncCommandBuilderExtensions
    {
        public static IAsyncCommandBuilder<T> Callback<T>(this IAsyncCommandBuilder<T> builder, Action<T> callback)
        {
            return builder
                .Callback(new Observer<T>(callback, ex => { }, () => { }));
        }
    }
}
