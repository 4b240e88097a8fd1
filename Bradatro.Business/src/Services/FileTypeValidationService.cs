/*
 * Decides from the extension alone whether a path names a supported image or video; the file
 * itself is not opened.
 */
namespace Bradatro.Business.Services
{
	using System.Linq;
	using System.IO;
	using Bradatro.Business.Contracts;
	using Bradatro.Business.Comparers;

	public class FileTypeValidationService : IFileTypeValidationService
	{
		public bool IsFileOfValidType(string filePath)
		{
			// Path.GetExtension keeps the leading dot, so "clip.MP4" gives ".MP4", which is then
			// looked up in both lists ignoring case.
			var extension = Path.GetExtension(filePath);

			return Constants.SupportedImageExtensions.Contains(extension, new OrdinalIgnoreCaseComparer()) ||
				Constants.SupportedVideoExtensions.Contains(extension, new OrdinalIgnoreCaseComparer());
		}
	}
}
