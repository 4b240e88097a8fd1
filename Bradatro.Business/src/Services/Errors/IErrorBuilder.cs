using velneNex.Umbrella;
using Bradatro.Business.Services;

namespace Bradatro.Business.Services.Errors
{
    /// <summary>
    /// An error builder checks for errors in a job, and tries to resolve
    /// the first error encountered.  
    /// 
    /// If no errors are encountered, the job stops executing and is returned.
    /// 
    /// If an error is encountered, the resolution is applied, and the process repeats.
    /// 
    /// When no errors are encountered, the job is returned.
    /// </summary>
    public interface IErrorBuilder
    {
        /// <summary>
        /// Check job for an errors.
        /// </summary>
        /// <param name="job">Job to check for errors.</param>
        /// <returns>The errors found.</returns>
        IAsyncValue<SynchronizationJob> FindErrors(SynchronizationJob job);
    }
}
