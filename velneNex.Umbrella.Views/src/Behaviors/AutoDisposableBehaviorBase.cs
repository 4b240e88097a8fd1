using System;
using System.Windows;
using System.Windows.Interactivity;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Views.Behaviors
{
	/// <summary>
	/// Runs Attach when the behavior is attached and disposes its result when it is detached.
	/// </summary>
	public abstract class AutoDisposableBehaviorBase<T> : Behavior<T> where T : DependencyObject
	{
		private IDisposable _attachment;

		/// <summary>
		/// May return null when there is nothing to undo.
		/// </summary>
		protected abstract IDisposable Attach();

		protected override void OnAttached()
		{
			base.OnAttached();

			_attachment = Attach();
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();

			_attachment.SafeDispose();
			_attachment = null;
		}
	}
}
