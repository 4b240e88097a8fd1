/*
 * Backs a sign-in screen: the Username and Password properties feed a replayed flag that, together
 * with an app-start flag, decides whether the Login command can run. OnInjected must run before
 * any command is read, because it creates and seeds both subjects that Login's can-execute gate
 * combines. A successful sign-in raises the app-start flag and shows status text. A failure or
 * error clears the password and shows a message. Register and ForgotPassword open web pages in a
 * browser, and a shared helper posts timed status messages.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Input;
using ApplicationFramework.Extensions;
using ApplicationFramework.Services;
using ApplicationFramework.Services.Messaging;
using velneNex.Umbrella;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Web;
using Bradatro.Business.Contracts;

namespace Bradatro.Presentation.Login
{
    public class BradatroLoginViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds whether both credentials are non-empty. With a buffer of one, each new subscriber
        /// first gets the latest value.
        /// </summary>
        private ReplaySubject<bool> _accountInfoEntered;
        /// <summary>
        /// Becomes true once a sign-in succeeds. Nothing in this class sets it back to false, so
        /// Login stays disabled from then on.
        /// </summary>
        private ReplaySubject<bool> _appStartInProgress;


        protected override void OnInjected()
        {
            base.OnInjected();

            // Both subjects are disposed with Subscriptions, so their lifetime ends with the view
            // model's subscriptions.
            _accountInfoEntered = new ReplaySubject<bool>(bufferSize: 1, scheduler: ThreadPoolScheduler).DisposeWith(Subscriptions);
            _appStartInProgress = new ReplaySubject<bool>(bufferSize: 1, scheduler: ThreadPoolScheduler).DisposeWith(Subscriptions);

            // Seeding both subjects with false lets CombineLatest in Login produce a value at
            // once, so the command starts disabled instead of waiting for both sources to emit.
            _accountInfoEntered.OnNext(false);
            _appStartInProgress.OnNext(false);

            NotifyWhenUserEntersAccountInfo();
        }


        private void NotifyWhenUserEntersAccountInfo()
        {
            // Recomputes the entered flag whenever either property changes, and once for the
            // current values. For example, a Username of "a" with an empty Password pushes false,
            // and typing any password then pushes true.
            this.ObservePropertiesWithInitialValue(nameof(Username), nameof(Password)).Select(_ => Username.HasValue() && Password.HasValue())
                .Subscribe(_accountInfoEntered)
                .DisposeWith(Subscriptions);
        }



        #region Properties

        #region Username

        public string Username
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        #endregion


        #region Password

        public string Password
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        #endregion

        #endregion


        #region Commands

        #region Login

        public ICommand Login
        {
            get
            {
                // The gate is enabled only while credentials are entered and no app start is under
                // way: (true, false) enables it, while (true, true) or (false, false) disables it.
                // The Do steps run when SignIn yields its result, so the debug line and the
                // ten-second validating status follow that result rather than preceding the call.
                return this.CommandProvider().GetAsync<bool>(@"Login", builder => builder.CanExecute(Observable.CombineLatest(_accountInfoEntered, _appStartInProgress, (infoEntered, isAppStarting) => infoEntered && !isAppStarting))
                                                                                  .Execute(_ => this.Services().Authentication.SignIn(Username, Password).Do(__ => this.Log().Debug(@"Begin authentication check")).Performance(@"BradatroLoginViewModel.Login").Do(__ => Status(@"Validating your credentials...", delay: TimeSpan.FromSeconds(10))).AsAsyncValue())
                                                                                  .Callback(success =>
                                                                                            {
                                                                                                // The callback gets the boolean from SignIn. False
                                                                                                // means the service answered but rejected the
                                                                                                // credentials.
                                                                                                if (success)
                                                                                                {
                                                                                                    // Raising this flag turns the CombineLatest gate
                                                                                                    // false and disables Login after a successful
                                                                                                    // sign-in.
                                                                                                    _appStartInProgress.OnNext(true);

                                                                                                    Status(@"Signed In!", delay: TimeSpan.FromSeconds(4));

                                                                                                    this.Log().Debug(@"End authentication check");
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    // Clearing the password changes Password, which the
                                                                                                    // observation in NotifyWhenUserEntersAccountInfo
                                                                                                    // picks up to recompute the can-execute gate.
                                                                                                    Password = string.Empty;

                                                                                                    this.Services().Messaging.Show(@"Invalid username or password.");
                                                                                                }
                                                                                            })
                                                                                  .Error(err =>
                                                                                         {
                                                                                             // The checks are ordered: a 401 response counts as
                                                                                             // bad credentials, any other response except 400
                                                                                             // counts as a reachability problem, and the
                                                                                             // remaining WebException cases get the no-connection
                                                                                             // message. Errors that are not WebException show
                                                                                             // nothing.
                                                                                             if (err is WebExceptionWithResponse && ((HttpWebResponse) ((WebException) err).Response).StatusCode == HttpStatusCode.Unauthorized)
                                                                                             {
                                                                                                 // This matches the rejected-credentials path in the
                                                                                                 // callback, so an unauthorized reply and a false
                                                                                                 // result look the same to the user.
                                                                                                 Password = string.Empty;

                                                                                                 this.Services().Messaging.Show(@"Invalid username or password.");
                                                                                             }
                                                                                             else if (err is WebExceptionWithResponse && ((HttpWebResponse) ((WebException) err).Response).StatusCode != HttpStatusCode.BadRequest)
                                                                                             {
                                                                                                 // A machine with a network still gets the
                                                                                                 // server-unreachable text, while a machine without
                                                                                                 // one gets the connection prompt.
                                                                                                 if (NetworkInterface.GetIsNetworkAvailable())
                                                                                                     this.Services().Messaging.Show("A network error occured.\nUnable to reach Bradatro servers.");
                                                                                                 else
                                                                                                     this.Services().Messaging.Show(@"This app requires a network connection, but no connection was detected.", @"Network connection", MessageBoxButton.OK);
                                                                                             }
                                                                                             else if (err is WebException)
                                                                                             {
                                                                                                 // The no-connection message is shown here without
                                                                                                 // checking whether a network is present.
                                                                                                 this.Services().Messaging.Show(@"This app requires a network connection, but no connection was detected.", @"Network connection", MessageBoxButton.OK);
                                                                                             }
                                                                                         }));
            }
        }

        #endregion


        #region Register

        public ICommand Register
        {
            get
            {
                // Navigation is scheduled on the thread pool and timed under its own label. Any
                // failure only shows an error box.
                return this.CommandProvider().GetAsync<Unit>(@"Register", builder => builder.Execute(_ => this.Services().Browser.NavigateTo(@"https://secure.bradatro.example/register?utm_source=windtu&utm_medium=register", scheduler: ThreadPoolScheduler).Performance(@"BradatroLoginViewModel.Register"))
                                                                                     .Error(_ => this.Services().Messaging.Show(@"Could not navigate to the Bradatro Registration page.", @"Error", MessageBoxButton.OK)));
            }
        }
        
        #endregion


        #region ForgotPassword

        public ICommand ForgotPassword
        {
            get
            {
                // The pattern matches Register: the browser opens a page off the UI thread, and
                // any error becomes a message box.
                return this.CommandProvider().GetAsync<Unit>(@"ForgotPassword", builder => builder.Execute(_ => this.Services().Browser.NavigateTo(@"https://secure.bradatro.example/forgot?utm_source=windtu", scheduler: ThreadPoolScheduler).Performance(@"BradatroLoginViewModel.ForgotPassword"))
                                                                                           .Error(_ => this.Services().Messaging.Show(@"Could not navigate to the Bradatro reset password page.", @"Error", MessageBoxButton.OK)));
            }
        }
        
        #endregion
        
        #endregion
        
        #region Methods

        /// <summary>
        /// Passes the text, the delay and the service schedulers to the status service, which is
        /// shared by the success and validating messages in Login.
        /// </summary>
        private void Status(string text, TimeSpan delay)
        {
            this.Services().Status.SerialStatus(delay, text, this.Services().Schedulers);
        }

        #endregion
    }
}
