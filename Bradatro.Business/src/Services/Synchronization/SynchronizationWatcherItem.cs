/*
 * Pairs a storage file with its target album for synchronization checks.
 */
using ApplicationFramework.Storage;

namespace Bradatro.Business.Services.Synchronization
{
	public class SynchronizationWatcherItem
	{
		public IStorageFile Item { get; set; }

		public string Album { get; set; }
	}
}
