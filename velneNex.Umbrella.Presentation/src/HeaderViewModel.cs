namespace velneNex.Umbrella.Presentation
{
    using System;
    using System.Linq.Expressions;
    using System.Windows.Media.Imaging;

    using global::Unity;

    using velneNex.Umbrella.Presentation.Resources;

    /// <summary>
    /// The header view model.
    /// </summary>
    public class HeaderViewModel : ViewModel, IHeaderViewModel
    {
        /// <summary>
        /// The title backing field.
        /// </summary>
        private string title;

        /// <summary>
        /// Gets or sets the menu title.
        /// </summary>
        public string Title
        {
            get
            {
                return this.title;
            }

            set
            {
                // SetValue takes the property selector so the change notification uses the name
                // Title without a string literal.
                this.SetValue(() => this.Title, ref this.title, value);
            }
        }

        /// <summary>
        /// Gets or sets the resource registry.
        /// </summary>
        [Dependency]
        public IResourceRegistry ResourceRegistry { get; set; }

        /// <summary>
        /// Gets or sets the path to the menu icon image.
        /// </summary>
        public string IconRelativePath { get; set; }

        /// <summary>
        /// Gets or sets the module.
        /// </summary>
        public string Module { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        public Type Type { get; set; }

        /// <summary>
        /// Gets the icon.
        /// </summary>
        public BitmapImage Icon
        {
            get
            {
                // A set Module takes precedence: the icon is then looked up by Module and
                // IconRelativePath, and Type is ignored.
                if (this.Module == null)
                {
                    // With neither Module nor Type set there is nothing to look up, so no icon is
                    // shown.
                    if (this.Type == null)
                        return null;

                    // ResourceRegistry is filled by Unity property injection; reading Icon before
                    // injection throws a NullReferenceException.
                    return this.ResourceRegistry.FindImage(this.Type);
                }

                return this.ResourceRegistry.FindImage(this.Module, this.IconRelativePath);
            }
        }
    }
}
