/*
 * View model for a prompt dialog. Caption, text and the entered value are properties stored by
 * name through the base class. The Ok and Cancel commands are obtained by key from the command
 * provider. Ok completes the prompt, and if completion fails it logs the error and cancels
 * instead. The cancel command only logs its own failures.
 */
namespace ApplicationFramework.Services.Messaging
{
    using System.Reflection;
    using ApplicationFramework.Contracts.Messaging;
    using velneNex.Umbrella.Client.Commands;
    using velneNex.Umbrella.Extensions;
    using velneNex.Umbrella.Logging;
    using velneNex.Umbrella.Presentation.Light;
    using System.Reactive;
    
    public class PromptViewModel : MessagingViewModelBase
	{
        private static ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public enum PromptType { Default, Text };

        /// <summary>
        /// A plain auto-property, unlike the name-stored properties below.
        /// </summary>
        public PromptType Type { get; set; }

        public string Caption
        {
            get { return this.GetValue<string>("Caption"); }
            set { this.SetValue<string>("Caption", value); }
        }

		public string Text
        {
            get { return this.GetValue<string>("Text"); }
            set { this.SetValue<string>("Text", value); }
        }

		public string Value
        {
            get { return this.GetValue<string>("Value"); }
            set { this.SetValue<string>("Value", value); }
        }

		public System.Windows.Input.ICommand Ok { get { return this.CommandProvider().Get("Ok", b => b.Execute((_) => this.Complete()).Error(err =>
        {
            _log.Error("Error while completing prompt");

            // Falling back to Cancel means a failed completion still ends the prompt through the
            // cancel path.
            this.Cancel();
        })); } }

        public System.Windows.Input.ICommand CancelCommand { get { return this.CommandProvider().Get("Cancel", b => b.Execute((_) => this.Cancel()).Error(err =>
        {
            _log.Error("Error while cancelling prompt");
        })); } }
    }
}
