/*
 * Specializes a synchronization error for folders, hiding the base properties with folder-typed
 * versions of the definition and source.
 */
namespace Bradatro.Business.Services.Errors
{
    public class FolderSynchronizationError
        : SynchronizationError
    {
		public new IFolderErrorDefinition Definition { get { return base.Definition as IFolderErrorDefinition; } }
		/// <summary>
		/// With new rather than override, code holding a base reference still gets the untyped base
		/// value.
		/// </summary>
		public new FolderSynchronization Source { get { return base.Source as FolderSynchronization; } }


		public FolderSynchronizationError(IFolderErrorDefinition definition, FolderSynchronization source)
			: base(definition, source)
        { }
    }
}
