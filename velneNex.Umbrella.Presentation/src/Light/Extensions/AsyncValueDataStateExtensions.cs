/*
 * Classifies a state by its order relative to Waiting and Completed. Below Waiting is new, from
 * Waiting up to but not including Completed is waiting, and Completed or above is completed.
 */
namespace velneNex.Umbrella.Presentation.Light.Extensions
{
	public static class AsyncValueDataStateExtensions
	{
		public static bool IsWaiting(this AsyncValueDataState state)
		{
			return (state >= AsyncValueDataState.Waiting && state < AsyncValueDataState.Completed);
		}

		public static bool IsCompleted(this AsyncValueDataState state)
		{
			return state >= AsyncValueDataState.Completed;
		}

		public static bool IsNew(this AsyncValueDataState state)
		{
			return state < AsyncValueDataState.Waiting;
		}

		/// <summary>
		/// Initialized covers both the waiting and completed ranges.
		/// </summary>
		public static bool IsInitialized(this AsyncValueDataState state)
		{
			return state >= AsyncValueDataState.Waiting;
		}
	}
}
