/*
 * A value with the cache policy it came with, fixed after construction and defaulting to Inherit.
 */
namespace velneNex.Umbrella.Presentation.Light.Extensions
{
	using velneNex.Umbrella.Web.Query.Cache;

	public class ValueContext
	{
		public ValueContext(object value, CachePolicy cachePolicy = CachePolicy.Inherit)
		{
			this.Value = value;
			this.CachePolicy = cachePolicy;
		}

		public object Value { get; private set; }

		public CachePolicy CachePolicy { get; private set; }
	}
}
