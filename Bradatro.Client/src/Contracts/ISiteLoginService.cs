/*
 * Contract for turning a URL into an address to navigate to.
 */
using System;
using velneNex.Umbrella;

namespace Bradatro.Client.Contracts
{
    public interface ISiteLoginService
    {
        IAsyncValue<Uri> GetNavigateToUri(string url);
    }
}
