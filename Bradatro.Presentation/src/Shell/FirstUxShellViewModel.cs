/*
 * Drives the first-run walkthrough. CurrentStep and CurrentVisualState advance together through
 * NextStepCommand. Reaching Step3 saves a setting recording that the intro flow was completed. The
 * embedded preferences view model starts with auto backup switched on, and FinishCommand saves
 * those preferences.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using velneNex.Umbrella.Client.Commands;
using ApplicationFramework.Extensions;
using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Light;
using Bradatro.Presentation.Preferences;

namespace Bradatro.Presentation.Shell
{
    public class FirstUxShellViewModel : ViewModelBase
    {
        public enum FirstUxStep
        {
            Login,
            Step1,
            Step2,
            Step3,
            Finished
        }

        public FirstUxShellViewModel()
        {
            // Starts at Step1 rather than Login, so the first Next moves to Step2.
            _currentStep = FirstUxStep.Step1;
            _currentVisualState = "Step1State";
            RegisterChildViewModels(UserUploadPreferences = new PreferencesViewModel());
        }

        protected override void OnInjected()
        {
            base.OnInjected();

            // Set after base injection, when the preferences child exists, so auto backup starts
            // on by default.
            UserUploadPreferences.AutoUpload.AutoBackup = true;
        }

        private FirstUxStep _currentStep;
        public FirstUxStep CurrentStep
        {
            get { return _currentStep; }
            // Raises no change notification, unlike CurrentVisualState.
            set{ _currentStep = value; }
        }

        private string _currentVisualState;
        public string CurrentVisualState
        {
            get { return _currentVisualState; }
            set { _currentVisualState = value; OnPropertyChanged("CurrentVisualState"); }
        }


        public PreferencesViewModel UserUploadPreferences { get; private set; }

        public ICommand NextStepCommand
        {
            get
            {
                return this.CommandProvider().Get("NextStepCommand", builder => builder
                        .Execute(_=> UpdateFirstUxStep())
                        .Error(e=> this.Log().Error("1st UX Next step failed", e))
                );
            }
        }

        public ICommand FinishCommand
        {
            get
            {
                // Reuses the preferences save command, so finishing saves the chosen upload
                // preferences.
                return UserUploadPreferences.SaveCommand;
            }
        }


        private IAsyncValue<Unit> UpdateFirstUxStep()
        {
            // Enum arithmetic: Step3 becomes Finished (4); a press after Finished gives 5, which
            // is not a member, so the default branch shows Step1State while _currentStep keeps
            // growing.
            _currentStep += 1;
            switch (_currentStep)
            {
                case FirstUxStep.Step1:
                    CurrentVisualState = "Step1State";
                    break;

                case FirstUxStep.Step2:
                    CurrentVisualState = "Step2State";
                    break;

                case FirstUxStep.Step3:
                    CurrentVisualState = "Step3State";
                    // The completion flag is written on reaching Step3, before the Finished step
                    // is shown.
                    SetFirstUxFlowCompleted();
                    break;
                case FirstUxStep.Finished:
                    CurrentVisualState = "FinishedState";
                    break;

                default:
                    CurrentVisualState = "Step1State";
                    break;
            }

            // Returns an already-available Unit, produced on the thread pool, to fit the command
            // builder's async signature.
            return AsyncValue.DeferredStart(() => Unit.Default, ThreadPoolScheduler);
        }

        private void SetFirstUxFlowCompleted()
        {
            // Write failures are only logged; the subscription is disposed with the view model's
            // Subscriptions.
            this.Services().Settings.SetValue("FirstUx.HasGoneThroughIntroFlow", true).Subscribe(Actions<Unit>.Null, e=>this.Log().Error(e)).DisposeWith(Subscriptions);
        }
    }
}
