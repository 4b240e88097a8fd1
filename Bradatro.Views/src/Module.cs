/*
 * Completes the page setup begun by the presentation Module: it resolves the page registry that
 * module put in the Unity container and fills it, so the presentation InitializeCore must run
 * first. Each page is keyed by its view type's full name, which is the key AttachViewModel later
 * passes to GetViewModel when a page loads, and is tied to a view model type name, an
 * ApplicationPages value and an address. The create-album dialog goes to the messaging service
 * instead, since it is shown as a dialog and not navigated to.
 */
using ApplicationFramework.Contracts.Messaging;
using Bradatro.Presentation;
using Bradatro.Presentation.Create_Album;
using Bradatro.Views.About;
using Bradatro.Views.Account;
using Bradatro.Views.Create_Album;
using Bradatro.Views.FirstUx;
using Bradatro.Views.Login;
using Bradatro.Views.ManualUpload;
using Bradatro.Views.Preferences;
using Bradatro.Views.Privacy;
using Bradatro.Views.Quality;
using Bradatro.Views.UploadProgress;
using Bradatro.Views.Wizard;
using global::Unity;
using velneNex.Umbrella.Presentation.Light;

namespace Bradatro.Views
{
    public static class Module
    {
        /// <summary>
        /// Registers each page with its view model and address (the registration also tells the
        /// navigation controller where the page is), and the dialog views the default messaging
        /// service shows.
        /// </summary>
        public static void InitializeCore(IUnityContainer container)
        {
            // Resolving the interface needs the instance the presentation module registered;
            // before that, resolution has nothing registered to return.
            var registry = container.Resolve<IViewModelRegistry<ApplicationPages>>();

            // The Empty and Account pages take their addresses from Constants; every other page
            // uses a pack path inside the Bradatro.Views assembly.
            registry.Register("Bradatro.Presentation.Shell.EmptyViewModel", typeof(EmptyPage).FullName, ApplicationPages.Empty, Constants.EmptyPageName);
            registry.Register("Bradatro.Presentation.Login.BradatroLoginViewModel", typeof(LoginPage).FullName, ApplicationPages.BradatroLogin, "Bradatro.Views;component/Login/LoginPage.xaml");
            registry.Register("Bradatro.Presentation.About.AboutViewModel", typeof(AboutPage).FullName, ApplicationPages.About, "Bradatro.Views;component/About/AboutPage.xaml");
            registry.Register("Bradatro.Presentation.ManualUpload.ManualUploadViewModel", typeof(ManualUploadPage).FullName, ApplicationPages.ManualUpload, "Bradatro.Views;component/ManualUpload/ManualUploadPage.xaml");
            registry.Register("Bradatro.Presentation.UploadProgress.UploadProgressViewModel", typeof(UploadProgressPage).FullName, ApplicationPages.UploadProgress, "Bradatro.Views;component/UploadProgress/UploadProgressPage.xaml");
            registry.Register("Bradatro.Presentation.Preferences.PreferencesViewModel", typeof(PreferencesPage).FullName, ApplicationPages.Preferences, "Bradatro.Views;component/Preferences/PreferencesPage.xaml");
            registry.Register("Bradatro.Presentation.Quality.QualityViewModel", typeof(QualityPage).FullName, ApplicationPages.Quality, "Bradatro.Views;component/Quality/QualityPage.xaml");
            registry.Register("Bradatro.Presentation.Privacy.PrivacyViewModel", typeof(PrivacyPage).FullName, ApplicationPages.Privacy, "Bradatro.Views;component/Privacy/PrivacyPage.xaml");
            registry.Register("Bradatro.Presentation.Account.AccountViewModel", typeof(AccountPage).FullName, ApplicationPages.Account, Constants.AccountPageName);
            // The shell page and the three step pages below all name FirstUxShellViewModel, so
            // each of the four view types gets a model of that one type, while each keeps its own
            // ApplicationPages value and address.
            registry.Register("Bradatro.Presentation.Shell.FirstUxShellViewModel", typeof(FirstUxShellPage).FullName, ApplicationPages.FirstUxShell, "Bradatro.Views;component/FirstUx/FirstUxShellPage.xaml");
            registry.Register("Bradatro.Presentation.Shell.FirstUxShellViewModel", typeof(FirstUxStep1Page).FullName, ApplicationPages.FirstUxStep1, "Bradatro.Views;component/FirstUx/FirstUxStep1Page.xaml");
            registry.Register("Bradatro.Presentation.Shell.FirstUxShellViewModel", typeof(FirstUxStep2Page).FullName, ApplicationPages.FirstUxStep2, "Bradatro.Views;component/FirstUx/FirstUxStep2Page.xaml");
            registry.Register("Bradatro.Presentation.Shell.FirstUxShellViewModel", typeof(FirstUxStep3Page).FullName, ApplicationPages.FirstUxStep3, "Bradatro.Views;component/FirstUx/FirstUxStep3Page.xaml");
            // The wizard pages each pair with their own view model type, unlike the first-run
            // steps above.
            registry.Register("Bradatro.Presentation.Wizard.WizardPreferencesViewModel", typeof(WizardPreferencesPage).FullName, ApplicationPages.WizardPreferences, "Bradatro.Views;component/Wizard/WizardPreferencesPage.xaml");
            registry.Register("Bradatro.Presentation.Wizard.WizardPrivacyViewModel", typeof(WizardPrivacyPage).FullName, ApplicationPages.WizardPrivacy, "Bradatro.Views;component/Wizard/WizardPrivacyPage.xaml");
            registry.Register("Bradatro.Presentation.Wizard.WizardQualityViewModel", typeof(WizardQualityPage).FullName, ApplicationPages.WizardQuality, "Bradatro.Views;component/Wizard/WizardQualityPage.xaml");
            registry.Register("Bradatro.Presentation.Wizard.WizardEducationViewModel", typeof(WizardEducationPage).FullName, ApplicationPages.WizardEducation, "Bradatro.Views;component/Wizard/WizardEducationPage.xaml");

            // The dialog's model comes from this registration, not from the page registry, so
            // CreateAlbumView never calls AttachViewModel; the two selectors hand the service the
            // model's Completed and Canceled members.
            container.Resolve<IAsyncMessagingService>().Register<CreateAlbumViewModel, CreateAlbumView>(vm => vm.Completed, vm => vm.Canceled);
        }

        /// <summary>
        /// Nothing is registered per child container.
        /// </summary>
        public static void InitializeChild(IUnityContainer container, string childContainerId)
        {
        }
    }
}
