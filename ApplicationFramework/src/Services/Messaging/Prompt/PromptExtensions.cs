using ApplicationFramework.Contracts.Messaging;

namespace ApplicationFramework.Services.Messaging.Prompt
{
    public static class PromptExtensions
    {
        public static IAsyncMessagingService RegisterPrompt(this IAsyncMessagingService service)
        {
            // The prompt closes when its Ok or Cancel command runs.
            service.Register<PromptViewModel, PromptControl>(vm => vm.Completed, vm => vm.Canceled);
            return service;
        }
    }
}
