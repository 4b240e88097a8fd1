/*
 * Repairs a folder name that contains illegal characters by asking the folder validation service
 * to substitute them. NonLegalCharactersErrorDefinition creates it as its only resolution.
 */
namespace Bradatro.Business.Services.Synchronization.Errors.FolderNameHasIllegalCharacters
{
	using Bradatro.Business.Contracts;
	using Bradatro.Business.Services.Errors;

	public class ReplaceIllegalCharactersResolution : IFolderErrorResolution
	{
		private readonly IFolderValidationService _folderValidationService;

		public ReplaceIllegalCharactersResolution(IFolderValidationService folderValidationService)
		{
			_folderValidationService = folderValidationService;
		}

		public string Name
		{
			get { return "ReplaceIllegalCharacters"; }
		}

		public void Apply(FolderSynchronization synchronization, SynchronizationJob job)
		{
			// replace the bad characters with underscore
			ReplaceIllegalCharacters(synchronization);
		}

		private void ReplaceIllegalCharacters(FolderSynchronization synchronization)
		{
			// Like the check, the replacement takes a batch, so the one synchronization is wrapped
			// in an array. Nothing is returned, so any change is made by the service to the
			// objects passed in.
			_folderValidationService.ReplaceIllegalCharacters(new[] { synchronization }, "_");
		}
	}
}
