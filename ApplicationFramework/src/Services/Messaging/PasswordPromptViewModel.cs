/*
 * View model for the password prompt, with its text properties stored by name in the base class.
 * Ok checks Value against a fixed format before completing, while Cancel, or an exception thrown
 * in Ok, ends the prompt through Cancel.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Input;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Presentation.Light;

namespace ApplicationFramework.Services.Messaging
{
    public class PasswordPromptViewModel : ApplicationFramework.Contracts.Messaging.MessagingViewModelBase
    {
        private static ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public enum PromptType
        {
            Default,
            Password,
            New,
            EnterNew,
            CreateNewPassword,
            RepeatedChecked
        }

        /// <summary>
        /// Plain auto-property with no change notification, unlike the properties below, and the Ok
        /// check never reads it.
        /// </summary>
        public PromptType Type { get; set; }

        public string Caption
        {
            get { return GetValue<string>("Caption"); }
            set { SetValue("Caption", value); }
        }

        public string Text
        {
            get { return GetValue<string>("Text"); }
            set { SetValue("Text", value); }
        }

        public string Information
        {
            get { return GetValue<string>("Information"); }
            set { SetValue("Information", value); }
        }

        /// <summary>
        /// Set by Ok when Value fails the format check; nothing in this class clears it.
        /// </summary>
        public string ErrorNotification
        {
            get { return GetValue<string>("ErrorNotification"); }
            set { SetValue("ErrorNotification", value); }
        }

        public string Value
        {
            get { return GetValue<string>("Value"); }
            set { SetValue("Value", value); }
        }

        public ICommand Ok
        {
            get
            {
                return this.CommandProvider().Get("Ok",
                                           b => b.Execute(_ =>
                                           {
                                               // First character is a letter, a digit 1 to 9, an
                                               // underscore or a hyphen, followed by at least five
                                               // letters, digits 0 to 9, underscores or hyphens, so
                                               // the minimum length is six. "abc123" passes,
                                               // "abc12" is too short, "0abcde" fails on its
                                               // leading zero and "abc 123" fails on the space.
                                               var vr = new Regex(@"^[a-zA-Z1-9_-][a-zA-Z0-9_-]{5}[a-zA-Z0-9_-]*$");
                                               // A null Value is matched as the empty string, which
                                               // fails and shows the error.
                                               if (vr.Match(Value ?? string.Empty).Success)
                                               {
                                                   Complete();
                                               }
                                               else
                                               {
                                                   ErrorNotification = "Invalid password format.";
                                               }
                                           })
                                              .Error(err =>
                                              {
                                                  // Any exception in the execute body is logged, and
                                                  // the prompt is canceled rather than left open.
                                                  _log.Error("Error while completing prompt");
                                                  Cancel();
                                              }));
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return this.CommandProvider().Get("Cancel",
                                           b => b.Execute(_ => Cancel())
                                              .Error(err => _log.Error("Error while cancelling prompt")));
            }
        }
    }
}
