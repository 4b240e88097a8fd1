using System;

namespace velneNex.Umbrella.Web.Query
{
    /// <summary>
    /// The result of a query together with the query that gives it.
    /// </summary>
    public interface IQueryEntity<out T> : IObservable<T>
    {
        IQuery Query { get; }
    }
}
