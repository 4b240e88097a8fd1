/*
 * Validates and cleans folder names and target album paths. Allowed characters are letters,
 * digits, underscore, space and hyphen, and names must be 2 to 50 characters long. Methods that
 * take FolderSynchronization trees first flatten them and keep only nodes that have a Source and a
 * name; the asynchronous ones evaluate on the thread-pool scheduler. Replace methods substitute
 * each disallowed character and keep '/' in target albums as a separator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Concurrency;
using Bradatro.Business.Contracts;
using System.Text.RegularExpressions;
using ApplicationFramework.Storage;

namespace Bradatro.Business.Services.Validation
{
	public class FolderValidationService : IFolderValidationService
	{
		/// <summary>
		/// These bounds match the regex quantifiers ({2} plus {0,48}, giving 2 to 50), but changing
		/// one does not change the other.
		/// </summary>
		private const int MinFolderNameLength = 2;
		private const int MaxFolderNameLength = 50;

		private readonly ISchedulers _schedulers;

		public FolderValidationService(ISchedulers schedulers)
		{
			_schedulers = schedulers;
		}

		public IAsyncValue<bool> CheckFolderNames(IEnumerable<FolderSynchronization> folderSynchronizationItems)
		{
			return ValidatehierarchicalFolderNames(folderSynchronizationItems);
		}

		public IAsyncValue<bool> CheckFolderNames(IStorageFolder folder)
		{
			// The match runs immediately on the caller's thread, and only the delivery of its
			// result is deferred to the thread pool; the regex enforces the 2 to 50 length as
			// well.
			var value = _FolderNameRegex.Match(folder.Name);
			return AsyncValue.DeferredStart(() => value.Success, _schedulers.ThreadPool);
		}

		public IAsyncValue<bool> CheckFolderName(string folderName)
		{
			var value = _FolderNameRegex.Match(folderName);
			return AsyncValue.DeferredStart(() => value.Success, _schedulers.ThreadPool);
		}

		public IAsyncValue<bool> CheckLength(IStorageFolder folder)
		{
			return AsyncValue.DeferredStart(() => { 
				var nameLength = folder.Name.Length;
				return nameLength >= MinFolderNameLength && nameLength <= MaxFolderNameLength;
			}, _schedulers.ThreadPool);
		}

		private IAsyncValue<bool> ValidatehierarchicalFolderNames(IEnumerable<FolderSynchronization> folders)
		{
			// The query is lazy, so flattening and matching run when All is evaluated inside the
			// deferred start, and an empty tree yields true.
			var folderList = folders
				.Flatten(f => f.Children.OfType<FolderSynchronization>())
				.Where(f => f.Source != null && f.Name.HasValue());

			var matches = folderList
				.Select(f => f.Name)
				.Select(name => _FolderNameRegex.Match(name));

			return AsyncValue.DeferredStart(() => matches.All(match => match.Success), _schedulers.ThreadPool);
		}

		public IAsyncValue<bool> CheckLengths(IEnumerable<FolderSynchronization> folderSynchronizationItems)
		{
			var folderList = folderSynchronizationItems
				.Flatten(f => f.Children.OfType<FolderSynchronization>())
				.Where(f => f.Source != null && f.Name.HasValue());

			// True only when no name falls outside 2 to 50 characters; for example, a length of 1
			// or 51 fails, and an empty list passes.
			return AsyncValue.DeferredStart(() => folderList.None(folder => {
				var length = folder.Name.Length;
				return length < MinFolderNameLength || length > MaxFolderNameLength;
			}), _schedulers.ThreadPool);
		}

		public IAsyncValue<bool> CheckFolderNameForIllegalCharatersAsync(IEnumerable<FolderSynchronization> folders)
		{
			return AsyncValue.DeferredStart(() => 
			{
				var folderList = folders
					.Flatten(f => f.Children.OfType<FolderSynchronization>())
					.Where(f => f.Source != null && f.Name.HasValue());

				var matches = folderList
					.Select(f => f.Name)
					.Select(name => _IllegalCharactersRegex.Match(name));

				// Returns true when no name contains a disallowed character, which is the opposite
				// sense of the synchronous CheckFolderNameForIllegalCharaters.
				return matches.None(match => match.Success);
			}, _schedulers.ThreadPool);
		}

		public bool CheckFolderNameForIllegalCharaters(IEnumerable<FolderSynchronization> folders)
		{
			var folderList = folders
				.Flatten(f => f.Children.OfType<FolderSynchronization>())
				.Where(f => f.Source != null && f.Name.HasValue());

			// Slashes are removed from the target album before matching so that separators are not
			// reported; for example, "Trips/Rome" is tested as "TripsRome". The result is true
			// when any name or album has a disallowed character.
			var matches = folderList.Select(f => new {
				FolderName = f.Name,
				TargetAlbumParts = string.Join("", f.TargetAlbum.Split('/'))
			})
			.Select(folderInfo => new System.Tuple<Match, Match>(
				_IllegalCharactersRegex.Match(folderInfo.FolderName),
				_IllegalCharactersRegex.Match(folderInfo.TargetAlbumParts)));
			

			return matches.Any(matchPair => matchPair.Item1.Success || matchPair.Item2.Success);
		}

		public void ReplaceIllegalCharacters(IEnumerable<FolderSynchronization> folders, string replacement)
		{
			var folderList = folders
				.Flatten(f => f.Children.OfType<FolderSynchronization>())
				.Where(f => f.Source != null && f.Name.HasValue());

			folderList
				.ForEach(folder => {
					// Mutates each folder in place. The name is cleaned as a whole, while the
					// album is cleaned segment by segment so that '/' survives; for example,
					// "A&B/C" with "_" gives "A_B/C".
					folder.Name = _IllegalCharactersRegex.Replace(folder.Name, replacement);

					var parts = folder.TargetAlbum.Split('/');

					var updatedParts = parts.Select(part => _IllegalCharactersRegex.Replace(part, replacement)).ToArray();

					folder.TargetAlbum = string.Join("/", updatedParts);
			});
		}

		public IFolderDescriptor ReplaceIllegalCharacters(IFolderDescriptor folder, string replacement)
		{
			var parts = folder.TargetAlbum.Split('/');
			var updatedParts = parts.Select(part => _IllegalCharactersRegex.Replace(part, replacement)).ToArray();
			var updatedTarget = string.Join("/", updatedParts);

			// The path is passed through unchanged, and the returned descriptor is whatever Set
			// yields.
			return folder.Set(
				path: folder.Path, 
				targetAlbum: updatedTarget, 
				name: _IllegalCharactersRegex.Replace(folder.Name, replacement));
		}

		public IFolderDescriptor[] ReplaceIllegalCharacters(IEnumerable<IFolderDescriptor> folders, string replacement)
		{
			return folders
				.Select(folder => ReplaceIllegalCharacters(folder, replacement))
				.ToArray();
		}

		/// <summary>
		/// Unlike the folder overloads, this does not split on '/', so slashes are replaced too.
		/// </summary>
		public string ReplaceIllegalCharacters(string name, string replacement)
		{
			return _IllegalCharactersRegex.Replace(name, replacement);
		}
		
		private static readonly Regex _FolderNameRegex = new Regex("^[a-zA-Z0-9_ -]{2}[a-zA-Z0-9_ -]{0,48}$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		/// <summary>
		/// Matches a single character outside the allowed set, so Replace substitutes each such
		/// character on its own.
		/// </summary>
		private static readonly Regex _IllegalCharactersRegex = new Regex("[^a-zA-Z0-9_ -]", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
	}
}
