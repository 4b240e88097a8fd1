/*
 * Gives WPF controls access to the current global service locator and to a command provider
 * resolved from it on first use.
 */
using System;
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using CommonServiceLocator;
using velneNex.Umbrella.Client.Commands;

namespace velneNex.Umbrella.Presentation
{
	public class ControlBase :
		Control,
		IServiceLocatorProvider
	{
		private ICommandProvider commandProvider;
		public ICommandProvider CommandProvider
		{
			get { return Lazy.Get(ref commandProvider, () => ServiceLocator.GetInstance<ICommandProvider>()); }
		}
		
		public IServiceLocator ServiceLocator
		{
			// Reads ServiceLocator.Current on every access, so it reflects whichever locator is
			// set at that moment.
			get { return global::CommonServiceLocator.ServiceLocator.Current; }
		}
	}
}
