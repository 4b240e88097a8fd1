/*
 * Detects illegal characters in a synchronized folder's name through the folder validation
 * service. It offers one resolution, which replaces those characters using the same service
 * instance.
 */
namespace Bradatro.Business.Services.Synchronization.Errors.FolderNameHasIllegalCharacters
{
	using Services.Errors;
	using Bradatro.Business.Contracts;

	public class NonLegalCharactersErrorDefinition : IFolderErrorDefinition
	{
		private readonly IFolderValidationService _folderValidationService;

		public NonLegalCharactersErrorDefinition(IFolderValidationService folderValidationService)
		{
			_folderValidationService = folderValidationService;

			Resolutions = new[]
			{
				new ReplaceIllegalCharactersResolution(folderValidationService)
			};
		}

		public bool IsFinal
		{
			get { return true; }
		}

		public bool HasError(FolderSynchronization folderSynchronization)
		{
			// The service checks a batch, so the single synchronization is wrapped in a
			// one-element array and the batch result is returned unchanged.
			return _folderValidationService.CheckFolderNameForIllegalCharaters(new[] { folderSynchronization });
		}

		public string Name
		{
			get { return "FolderContainsIllegalCharactersError"; }
		}

		public IFolderErrorResolution[] Resolutions { get; private set; }
	}
}
