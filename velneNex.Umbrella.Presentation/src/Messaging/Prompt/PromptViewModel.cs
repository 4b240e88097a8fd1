/*
 * View model for a prompt dialog. Caption, message text and the edited value live in the base
 * class's named property store. Its Ok and Cancel commands end the dialog through the Controller,
 * which must be set before either runs.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using CommonServiceLocator;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Presentation.Messaging.Prompt;
using velneNex.Umbrella.Services.Messaging;

namespace velneNex.Umbrella.Presentation.Messaging.Prompt
{
	public class PromptViewModel : ViewModelBase, IMessagingViewModel
	{
		public PromptType Type { get; set; }

		public string Caption
		{
			get { return GetValue<string>("Caption"); }
			set { SetValue<string>("Caption", value); }
		}

		public string Text
		{
			get { return GetValue<string>("Text"); }
			set { SetValue<string>("Text", value); }
		}

		public string Value
		{
			get { return GetValue<string>("Value"); }
			set { SetValue<string>("Value", value); }
		}

		public IMessagingController Controller { get; set; }

		public ICommand Ok
		{
			get
			{
				// Complete reports success to the messaging service; if it throws, the error
				// handler below falls back to Cancel.
				return this.CommandProvider().Get("Ok",
						b => b.Execute(_ =>
							{
								Controller.Complete();
							})
							.Error(err =>
							{
								// We still need a return, even in the exception case!
								this.Log().Error("Error while completing prompt");
								Controller.Cancel();
							})
							);
			}
		}

		public ICommand Cancel
		{
			get
			{
				// Unlike Ok, a failure here is only logged, with no further attempt to close the
				// dialog.
				return this.CommandProvider().Get("Cancel",
						b => b.Execute(_ =>
							{
								Controller.Cancel();
							})
							.Error(err =>
								{
									this.Log().Error("Error while cancelling prompt");
								}));
			}
		}

		public enum PromptType
		{
			Default,
			Text,
			Password,
		}
	}
}
