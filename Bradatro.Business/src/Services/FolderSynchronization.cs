/*
 * Folder node in a synchronization tree, holding parent, children, target album path, display name
 * and privacy. The constructor gets the folder validation service from the service locator. It
 * uses it to clean each '/'-separated part of the target album and the source folder's name,
 * replacing illegal characters with '_'.
 */
using System.Collections.Generic;
using System.Linq;
using ApplicationFramework.Storage;
using Bradatro.Business.Contracts;
using CommonServiceLocator;
using velneNex.Umbrella.Extensions;
using Bradatro.Entities;

namespace Bradatro.Business.Services
{
    public class FolderSynchronization : ItemSynchronization<IStorageFolder>
    {
        private readonly IFolderValidationService _validationService;

        public FolderSynchronization(FolderSynchronization parent, string targetAlbum, IStorageFolder folder)
            : base(folder)
        {
            // Resolved first because both the album and name cleaning below use it.
            _validationService = ServiceLocator.Current.GetInstance<IFolderValidationService>();
            
            Parent = parent;
            TargetAlbum = ReplaceIllegalCharacters(targetAlbum);
            Name = folder != null ? _validationService.ReplaceIllegalCharacters(folder.Name, "_") : "";
            // Defaults to public until SetPrivacy replaces it.
            Privacy = new Privacy(PrivacySetting.Public);
        }

        public IEnumerable<ItemSynchronization> Children { get; private set; }
        public FolderSynchronization Parent { get; private set; }
        public string TargetAlbum { get; set; }

        /// <summary>
        /// Stored as given, not copied; Children stays null until this is called.
        /// </summary>
        public FolderSynchronization SetChildren(IEnumerable<ItemSynchronization> children)
        {
            Children = children;
            return this;
        }

        public string Name { get; set; }
        public Privacy Privacy { get; private set; }

        public void SetPrivacy(Privacy privacyValue)
        {
            Privacy = privacyValue;
            // Privacy cascades recursively to child folders only; file children are untouched, and
            // null Children ends the cascade.
            if (Children != null)
            {
                Children.OfType<FolderSynchronization>().ForEach(folder => folder.SetPrivacy(privacyValue));
            }
        }

        private string ReplaceIllegalCharacters(string targetAlbum)
        {
            // "/x/y" splits into "", "x" and "y", each cleaned then rejoined, so the leading slash
            // and folder depth survive.
            var originalPaths = targetAlbum.Split('/');

            var filteredPaths = originalPaths.Select(part => _validationService.ReplaceIllegalCharacters(part, "_")).ToArray();

            return string.Join("/", filteredPaths);
        }
    }
}
