using System;

namespace velneNex.Umbrella.Web.Query
{
    /// <summary>
    /// A web resource; its queries start from BaseUri.
    /// </summary>
    public interface IRepository : IServiceLocatorProvider
    {
        Uri BaseUri { get; }
    }
}
