using System;
using System.Reactive;
using velneNex.Umbrella;

namespace Bradatro.Client.Extensions
{
    /// <summary>
    /// An upload request ready to be handed to the background transfer service.
    /// </summary>
    public class BackgroundQueryBuilder
    {
        private readonly Func<IAsyncValue<Unit>> _toBackgroundQuery;

        internal BackgroundQueryBuilder(Func<IAsyncValue<Unit>> toBackgroundQuery)
        {
            _toBackgroundQuery = toBackgroundQuery;
        }

        public IAsyncValue<Unit> ToBackgroundQuery()
        {
            return _toBackgroundQuery();
        }
    }
}
