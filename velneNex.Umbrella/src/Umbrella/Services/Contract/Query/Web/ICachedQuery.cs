using System;
using velneNex.Umbrella.Web.Query;

namespace Umbrella.Services.Contract.Query.Web
{
	/// <summary>
	/// A query answered through the cache; the cache key is its Uri.
	/// </summary>
	public interface ICachedQuery : IQuery
	{
		void AddIgnoredParameter( string parameterName );

		void AddCustomKeySelector( Func<IQuery, string, string> selector );
	}
}
