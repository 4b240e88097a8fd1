/*
 * Exposes the application version three ways: as a formatted string, as a System.Version and as a
 * single integer.
 */
using System;
using velneNex.Umbrella;

namespace Bradatro.Business.Contracts
{
    public interface IVersionService
    {
        IAsyncValue<string> GetCurrentFormattedApplicationVersion();
        IAsyncValue<Version> GetCurrentBuildVersion();
        IAsyncValue<int> GetCurrentApplicationVersionNumber();
    }
}
