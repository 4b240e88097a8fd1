/*
 * Models one navigation target as a page name, an optional fragment and a string-keyed parameter
 * dictionary, convertible to and from a URI. It also carries an optional entity handed over with
 * the navigation, and an ordering that ignores the fragment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using velneNex.Umbrella.Composite.Navigation;

namespace velneNex.Umbrella.Presentation.Navigation
{
	public class NavigationRequest
	{
		private string _fragment;
		private readonly IDictionary<string, string> _parameters;
		
		private object NavigationEntity;

		public NavigationRequest(string pageName, string fragment = null, params KeyValuePair<string, string>[] parameters)
		{
			this.PageName = pageName;
			this.Fragment = fragment;
			// Duplicate keys in parameters make ToDictionary throw.
			this._parameters = parameters.ToDictionary(p => p.Key, p => p.Value);
		}

		public string PageName { get; private set; }

		public IDictionary<string, string> Parameters
		{
			get { return this._parameters; }
		}

		public event EventHandler FragmentChanged;
		public string Fragment
		{
			get { return this._fragment; }
			private set
			{
				if (this._fragment != value)
				{
					this._fragment = value;
					if (this.FragmentChanged != null) this.FragmentChanged(this, EventArgs.Empty);
				}
			}
		}

		public Uri AsUri()
		{
			var parameters = this.Parameters.Select(v => new Tuple<string, string> { First = v.Key, Second = v.Value }).ToArray();

			return NavigationHelper
					.GetNavigationUri(
							this.PageName,
							this.Fragment,
							parameters);
		}

		public static NavigationRequest FromUri(string uri)
		{
			return FromUri(new Uri(uri, UriKind.Relative));
		}

		public static NavigationRequest FromUri(Uri uri)
		{
			// The relative URI is anchored under a pack base because Query, Fragment and path
			// components aren't available on a relative Uri.
			var targetUri = new Uri("pack://application:,,,/" + uri.OriginalString, UriKind.Absolute);
			// Splitting on '?' as well drops the leading question mark; for "Page.xaml?id=5&x" the
			// pairs are "id=5" and "x", giving id="5" and x="".
			var pairs = targetUri.Query.Split(new[] { '?', '&' }, StringSplitOptions.RemoveEmptyEntries);
			var parms = pairs.Select(p =>
			{
				var split = p.Split(new[] { '=' });
				return new KeyValuePair<string, string>(
						Uri.UnescapeDataString(split[0]),
						split.Length > 1 ? Uri.UnescapeDataString(split[1]) : string.Empty);
			}).ToArray();

			// Fragment includes the '#', which is stripped; a URI without a fragment gives an
			// empty string.
			var result = new NavigationRequest(
					targetUri.GetComponents(UriComponents.Path, UriFormat.Unescaped),
					targetUri.Fragment.Replace("#", ""),
					parms);

			return result;
		}

		/// <summary>
		/// Comparisons are yielded lazily in this order and the first nonzero one wins, so the
		/// value lookup is only reached when the key check returned 0.
		/// </summary>
		private IEnumerable<Func<NavigationRequest, int>> GetCompareWithoutFragmentComparisons(NavigationRequest request)
		{
			yield return r => this.PageName.CompareTo(r.PageName);
			yield return r => this.Parameters.Count - r.Parameters.Count;
			foreach (var kv in request.Parameters)
			{
				yield return r => this.Parameters.ContainsKey(kv.Key) ? 0 : -1;
				// We don't just return 0 because the client might allow the same parameter name, but with different values.
				yield return r => this.Parameters[kv.Key].CompareTo(kv.Value);
			}
		}

		/// <summary>
		/// Example: {a=1} against {a=2} on the same page: names and counts tie, the key exists, and
		/// "1" vs "2" gives a negative result.
		/// </summary>
		public int CompareWithoutFragment(NavigationRequest request)
		{
			foreach (var comparer in this.GetCompareWithoutFragmentComparisons(request))
			{
				var comparison = comparer(request);
				if (comparison != 0) return comparison;
			}
			return 0;
		}

		public void SetEntity(object entity)
		{
			this.NavigationEntity = entity;
		}
		public object GetEntity()
		{
			if (this.NavigationEntity == null) return null;

			return this.NavigationEntity;
		}
		/// <summary>
		/// Returns the entity and clears it, so a second call yields null.
		/// </summary>
		public object RetrieveEntity()
		{
			var entity = this.GetEntity();
			this.SetEntity(null);
			return entity;
		}
	}
}
