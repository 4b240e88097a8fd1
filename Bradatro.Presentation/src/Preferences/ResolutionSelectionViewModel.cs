/*
 * Builds the list of upload resolutions for the current user and saves the chosen one. User
 * details are fetched first, then the stored resolution setting is read, defaulting to the
 * account's preferred picture size. The resolutions allowed for a premium or standard account are
 * wrapped in a selectable list whose selection callback writes the setting back.
 */
using System.Reactive.Linq;
using System.Linq;
using velneNex.Umbrella;
using velneNex.Umbrella.Presentation.Light;
using Bradatro.Business;
using velneNex.Umbrella.Presentation.Light.Extensions;

namespace Bradatro.Presentation.Preferences
{
    using Constants = Bradatro.Business.Constants;

    /// <summary>
    /// Lists the upload resolutions allowed for the current account and persists the user's choice.
    /// </summary>
    public class ResolutionSelectionViewModel : velneNex.Umbrella.Presentation.Light.ViewModelBase
    {
        public IAsyncValueViewModel Resolutions
        {
            get
            {
                // Settings are read inside SelectMany because the default value comes from the
                // user details, so they cannot be read before those arrive.
                return this.AsyncValueViewModelProvider().Get<SelectableListViewModel<Constants.ResolutionItem>>("Resolutions", builder => builder.Execute(() =>
                    this.Services().AccountMonitor.GetUserDetails(this.Services().Authentication.CurrentIdentity.Username)
                    .SelectMany(user => this.Services().Settings.GetValue("SynchronizationService.PhotoUploadResolution", () => user.PreferredPictureSize).Select(s => new { IsPremium = user.IsPremiumAccount, PreferredSize = s }))
                    .Select(x =>
                    {
                        // Materialized once so the list and both selection lookups share the same
                        // items.
                        var resolutions = Constants.GetResolutions(x.IsPremium).ToArray();

                        // The stored size is selected if it is offered; otherwise the item with
                        // resolution 0 is selected, or null if there is none.
                        return new SelectableListViewModel<Constants.ResolutionItem>(resolutions, rvm => this.Services().Settings.SetValue("SynchronizationService.PhotoUploadResolution", rvm.Resolution))
                        {
                            ServiceLocator = ServiceLocator,
                            SelectedItem = resolutions.FirstOrDefault(i => i.Resolution == x.PreferredSize) ?? resolutions.FirstOrDefault(i=>i.Resolution == 0)
                        };
                    })
                    .AsAsyncValue()));
            }
        }
    }
}
