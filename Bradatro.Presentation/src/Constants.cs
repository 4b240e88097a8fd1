/*
 * Holds shared constants: settings keys, external links, view resource paths, groups of
 * application pages, the account levels treated as paid, and tables that map error codes to
 * user-facing text.
 */
namespace Bradatro.Presentation
{
    using System.Collections.Generic;
    using Bradatro.Entities;

    public static class Constants
    {
        /// <summary>
        /// These keys name stored settings and must stay stable, or values saved earlier will no
        /// longer be found.
        /// </summary>
        public const string WizardCompletedSettingName = "Wizard.Completed";
        public const string WizardToManualUploadSettingName = "Wizard.ManualUpload";
        public const string MinimizedPopupShowedSettingName = "PopupShowed";
        /// <summary>
        /// GoProLink and UpgradeAccountLink have the same values as the URLs written inline in
        /// AccountViewModel's ViewPlanOptions and GetMoreStorage commands.
        /// </summary>
        public const string GoProLink = "http://site.example/upgrade?utm_source=windtu&utm_medium=goPRO";
        public const string HelpCenterLink = "http://help.site.example/entries/21777002-backup-for-windows?utm_source=windtu&utm_medium=helpcenter";
        public const string RegisterLink = "https://secure.site.example/register?utm_source=windtu&utm_medium=register";
        public const string UpgradeAccountLink = "http://site.example/pricing?utm_source=windtu&utm_medium=pricing";
        public const string ForgotPasswordLink = "https://secure.site.example/forgot?utm_source=windtu";
        public const string DefaultProfilePicture = "/Assets/Icons/avatar.png";
        /// <summary>
        /// Component paths take the form "Assembly;component/path-to-xaml".
        /// </summary>
        public const string EmptyPageName = "Bradatro.Views;component/EmptyPage.xaml";
        public const string AccountPageName = "Bradatro.Views;component/Account/AccountPage.xaml";
        /// <summary>
        /// The signed-out group is an empty array rather than null, so code can enumerate it
        /// without checking.
        /// </summary>
        public static readonly ApplicationPages[] SignedOutPages = new ApplicationPages[] { };
        public static readonly ApplicationPages[] SignedInPages = new[] { ApplicationPages.Preferences, ApplicationPages.ManualUpload, ApplicationPages.UploadProgress };
        public static readonly ApplicationPages[] FirstUxPages = new[] { ApplicationPages.FirstUxShell, ApplicationPages.FirstUxStep1, ApplicationPages.FirstUxStep2, ApplicationPages.FirstUxStep3 };
        public static readonly ApplicationPages[] WizardPages = new[] { ApplicationPages.WizardPreferences, ApplicationPages.WizardPrivacy, ApplicationPages.WizardQuality, ApplicationPages.WizardEducation };
        /// <summary>
        /// AccountViewModel.GetMoreStorage is disabled for an account whose level is in this list
        /// of eight levels. Contains scans the list in order.
        /// </summary>
        public static readonly List<AccountLevel> ProAccounts = new List<AccountLevel>() { AccountLevel.Pro, AccountLevel.HighProPickAPlan, AccountLevel.HighPro, AccountLevel.MediumPro, AccountLevel.LowPro, AccountLevel.CorporatePro, AccountLevel.BandwidthPro, AccountLevel.DemoPro };

        /// <summary>
        /// Keys are error codes, and values are questions asking the user to continue. Only the two
        /// errors that can be handled by creating new albums are listed.
        /// </summary>
        public static Dictionary<string, string> ErrorToPromptMessage = new Dictionary<string, string>
        {
            { "FolderHasTooManyFoldersError", "One or more of your directories contain too many subdirectories. Bradatro will attempt to correct this by creating new albums. Your local files and directories, however, will not be touched. Do you want to continue? " },
            { "FolderIsTooBigError", "One or more of your directories contain too many files. Bradatro will attempt to correct this by creating new albums. Your local files and directories, however, will not be touched. Do you want to continue?" }
        };

        /// <summary>
        /// This table covers four error codes, including the two in the prompt table, and each
        /// message tells the user to remove items before uploading. A code missing from a table has
        /// no text here.
        /// </summary>
        public static Dictionary<string, string> ErroToNotificationMessage = new Dictionary<string, string>
        {
            { "FolderHasTooManyFoldersError", "One or more of your directories contain too many subdirectories, you must remove inappropriate items to start the upload." },
            { "FolderIsTooBigError", "One or more of your directories contain too many files, you must remove inappropriate items to start the upload." },
            { "FolderIsTooDeepError", "One or more of your directories is too deep, you must remove inappropriate items to start the upload." },
            { "FolderContainsIllegalCharactersError", "One or more of your directories have names with invalid characters, you must remove them to start the upload." }
        };
    }
}
