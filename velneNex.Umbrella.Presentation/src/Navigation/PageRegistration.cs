/*
 * Pairs a page value with the URI string it is registered under; both are fixed at construction.
 */
using System;
using CommonServiceLocator;
using velneNex.Umbrella.Composite.Navigation;

namespace velneNex.Umbrella.Presentation.Navigation
{
	public class PageRegistration<T>
	{
		public PageRegistration(T page, string uri)
		{
			this.Page = page;
			this.Uri = uri;
		}

		public T Page { get; private set; }

		public string Uri { get; private set; }
	}
}
