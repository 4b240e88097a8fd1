/*
 * Exposes the version of the assembly holding this code and a command that asks the email service
 * to send a message to the support address. If sending fails, a message box tells the user
 * instead.
 */
namespace Bradatro.Presentation.About
{
    using System.Reflection;
    using System.Windows.Input;
    using velneNex.Umbrella.Client.Commands;
    using velneNex.Umbrella.Extensions;
    using velneNex.Umbrella.Presentation.Light;
    using System.Globalization;
    using System;

    public class AboutViewModel : ViewModelBase
    {
        public Version VersionNumber
        {
            get
            {
                // GetExecutingAssembly returns the assembly containing this view model, so the
                // version shown is this presentation assembly's. It is read again on every get.
                var assembly = Assembly.GetExecutingAssembly();
                return assembly.GetVersionNumber();
            }
        }

        public ICommand SendMailToSupport
        {
            get
            {
                // The format string has no placeholders, so the error text is shown exactly as
                // written.
                return this.CommandProvider()
                    .GetAsync(
                        "SendMailToSupport",
                        builder => builder.Execute(_ => this.Services().EmailService.Send(ThreadPoolScheduler, to: "mobilesupport@site.example"))
                                          .Error(
                                              ex =>
                                              this.Services().Messaging.Show(
                                                  string.Format(CultureInfo.CurrentCulture,
                                                                "Couldn't send email to support."))));
            }
        }
    }
}
