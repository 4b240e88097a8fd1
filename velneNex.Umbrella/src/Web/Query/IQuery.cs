using System;

namespace velneNex.Umbrella.Web.Query
{
    /// <summary>
    /// A query ready to run; each subscription sends it.
    /// </summary>
    public interface IQuery : IObservable<QueryResponse>, IServiceLocatorProvider
    {
        Uri Uri { get; }
    }
}
