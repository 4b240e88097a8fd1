/*
 * Builds relative navigation addresses of the form "/target?key=value&...#fragment". Every
 * overload forwards to the three-argument method; the generic overloads use the page type's name
 * as the target, and overloads without parameters pass an empty array.
 */
using System;
using System.Linq;

namespace velneNex.Umbrella.Presentation.Navigation
{
	public class NavigationHelper
	{
		private const string URI_WITHOUTPARAMETERS = "/{0}";
		private const string URI_WITHPARAMETERS = "/{0}?{1}";
		private const string URI_PARAMETERS = "{0}={1}";

		public static Uri GetNavigationUri(string target)
		{
			return GetNavigationUri(target, null, new Tuple<string, string>[] { });
		}

		public static Uri GetNavigationUri(string target, params Tuple<string, string>[] parameters)
		{
			return GetNavigationUri(target, null, parameters);
		}

		public static Uri GetNavigationUri<TPage>()
		{
			// Only the simple type name is used, without its namespace, so a page type HomePage
			// gives "/HomePage".
			return GetNavigationUri(typeof(TPage).Name, null, new Tuple<string, string>[] { });
		}

		public static Uri GetNavigationUri<TPage>(params Tuple<string, string>[] parameters)
		{
			return GetNavigationUri(typeof(TPage).Name, null, parameters);
		}

		public static Uri GetNavigationUri<TPage>(string fragment, params Tuple<string, string>[] parameters)
		{
			return GetNavigationUri(typeof(TPage).Name, fragment, parameters);
		}

		/// <summary>
		/// Only values are escaped, not keys. For example, target "Edit" with ("id", "a b") and
		/// fragment "x" gives "/Edit?id=a%20b#x".
		/// </summary>
		public static Uri GetNavigationUri(string target, string fragment, params Tuple<string, string>[] parameters)
		{
			// A null parameters array would make ToList throw, which is why the overloads pass an
			// empty array instead of null.
			var paramList = parameters.ToList();
			// With no parameters the "?" is left out, so target "Home" gives "/Home" and not
			// "/Home?". Pairs are joined with "&" in the order they were given.
			var navigationUri = paramList.Any()
			                    	? string.Format(URI_WITHPARAMETERS,
			                    	                target,
			                    	                string.Join("&",
			                    	                            paramList.Select(
			                    	                            	navParam =>
			                    	                            	string.Format(URI_PARAMETERS, navParam.First,
			                    	                            	              Uri.EscapeDataString(navParam.Second))).ToArray()))
			                    	: string.Format(URI_WITHOUTPARAMETERS, target);

			// Both a null and an empty fragment mean no "#" part is added.
			if (!string.IsNullOrEmpty(fragment))
			{
				navigationUri += "#" + fragment;
			}
			// The result is always relative, rooted at "/".
			return new Uri(navigationUri, UriKind.Relative);
		}
	}
}
