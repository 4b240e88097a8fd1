/*
 * Builds one folder entry for the preferences page, either from a raw path, watch flag and target
 * album, or from an existing folder descriptor. The constructors only store these inputs; the
 * public properties stay unset until OnInjected runs, because sanitizing needs the injected
 * validation service, which replaces illegal characters with underscores. After filling the
 * properties, it asks the album service for the root album identifier. It then initializes the
 * child FolderPropertiesViewModel with that identifier and a new descriptor built from the
 * sanitized values.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using CommonServiceLocator;
using velneNex.Umbrella.Presentation.Light;
using Bradatro.Business.Contracts;
using Bradatro.Business.Services;
using System.Reactive.Linq;
using velneNex.Umbrella.Extensions;

namespace Bradatro.Presentation.Preferences
{
    public class FolderDescriptorViewModel : ViewModelBase
    {
        private string _Path;
        private bool _IsWatched;
        private string _TargetAlbum;
        private IFolderDescriptor _FolderDescriptor;

        public FolderDescriptorViewModel(string path, bool isWatched, string targetAlbum)
        {
            _Path = path;
            _IsWatched = isWatched;
            _TargetAlbum = targetAlbum;

            RegisterChildViewModels(FolderProperties = new FolderPropertiesViewModel());
        }

        public FolderDescriptorViewModel(IFolderDescriptor descriptor)
        {
            _FolderDescriptor = descriptor;

            RegisterChildViewModels(FolderProperties = new FolderPropertiesViewModel());
        }

        public string Path
        {
            get;
            set;
        }

        public bool IsWatched
        {
            get;
            set;
        }

        public string FolderName
        {
            get;
            set;
        }

        public string TargetAlbum
        {
            get;
            set;
        }

        public ICommand DeleteCommand
        {
            get;
            set;
        }

        public FolderPropertiesViewModel FolderProperties
        {
            get;
            private set;
        }

        public sealed override IServiceLocator ServiceLocator
        {
            get
            {
                return base.ServiceLocator;
            }
            set
            {
                base.ServiceLocator = value;
            }
        }

        protected override void OnInjected()
        {
            base.OnInjected();

            UpdatePropertiesWithValidNames();
        }

        private void UpdatePropertiesWithValidNames()
        {
            if (_FolderDescriptor != null) // If a descriptor was given, use it
            {
                // The stored descriptor is replaced by the sanitized result, so later reads of
                // _FolderDescriptor see the cleaned names.
                _FolderDescriptor = this.Services().ValidationService.ReplaceIllegalCharacters(_FolderDescriptor, "_");
                Path = _FolderDescriptor.Path;
                IsWatched = _FolderDescriptor.IsWatched;
                TargetAlbum = _FolderDescriptor.TargetAlbum;
                FolderName = _FolderDescriptor.Name;
            }
            else
            {
                Path = _Path;
                IsWatched = _IsWatched;
                // Only the first and last '/' segments are kept, and only the last is sanitized.
                // For example, "Root/Sub/Leaf" becomes "Root/Leaf". A value with no slash is
                // repeated, so "Leaf" becomes "Leaf/Leaf". A null target album throws here.
                string[] elements = _TargetAlbum.Split('/');
                TargetAlbum = elements.First() + "/" + this.Services().ValidationService.ReplaceIllegalCharacters(elements.Last(), "_");
                // GetFileName takes the last segment of the path, so "C:\Photos\Trip" gives
                // "Trip". A path that ends in a separator yields an empty name.
                FolderName = this.Services().ValidationService.ReplaceIllegalCharacters(System.IO.Path.GetFileName(_Path), "_");
            }

            // FolderProperties is initialized inside Do for each emitted identifier. Errors are
            // only logged, and the subscription is disposed together with this view model's
            // Subscriptions.
            this.Services().Album
                .GetRootAlbumIdentifier()
                .Do(album => FolderProperties.Initialize(album, new FolderDescriptor(Path, IsWatched, TargetAlbum)))
                .Subscribe(_ => { }, e => this.Log().Error("Could not get root album identifier", e))
                .DisposeWith(Subscriptions);
        }
    }
}
