/*
 * Specializes a synchronization error for files, re-exposing the base definition and source under
 * file-specific types.
 */
namespace Bradatro.Business.Services.Errors
{
    public class FileSynchronizationError
        : SynchronizationError
    {
		/// <summary>
		/// The as-cast yields null, not an exception, when the base value is another type.
		/// </summary>
		public new IFileErrorDefinition Definition { get { return base.Definition as IFileErrorDefinition; } }
		public new FileSynchronization Source { get { return base.Source as FileSynchronization; } }


		public FileSynchronizationError(IFileErrorDefinition definition, FileSynchronization source)
			: base(definition, source)
        { }
    }
}
