/*
 * Shows a text prompt through an asynchronous messaging service and turns the dialog's outcome
 * into an async value holding the entered text.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using CommonServiceLocator;
using velneNex.Umbrella.Data;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Messaging.Prompt;
using velneNex.Umbrella.Services.Messaging;

namespace velneNex.Umbrella.Presentation.Messaging.Prompt
{
	public static class PromptExtensions
	{
		public static IAsyncValue<string> Prompt(
				this IAsyncMessagingService service,
				IServiceLocator serviceLocator,
				string caption,
				string text,
				IScheduler scheduler,
				PromptViewModel.PromptType type = PromptViewModel.PromptType.Default,
				string defaultValue = null)
		{
			PromptViewModel vm = new PromptViewModel()
			{
				ServiceLocator = serviceLocator,
				Caption = caption,
				Text = text,
				Value = defaultValue,
				Type = type,
			};

			// Only an Ok result yields vm.Value, read after the dialog closes so it holds what the
			// user typed; any other result completes with no value, both on the given scheduler.
			return service
					.ShowAsync(vm)
					.SelectMany(result => result == MessagingResult.Ok
							? Observable.Return(vm.Value, scheduler)
							: Observable.Empty<string>(scheduler))
					.AsAsyncValue();
		}

	}
}
