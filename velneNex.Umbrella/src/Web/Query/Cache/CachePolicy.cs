/*
 * Names cache behaviours; Inherit is zero, the default of unset values.
 */
namespace velneNex.Umbrella.Web.Query.Cache
{
	public enum CachePolicy
	{
		Inherit,
		NoCache,
		CacheOnly,
		CacheAndRefresh,
		CacheThenRefresh,
		OnlyOnNull
	}
}
