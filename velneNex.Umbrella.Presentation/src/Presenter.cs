/*
 * Puts a view for a model into a named region and activates or deactivates it there. Show is a
 * composite of CreateView and then Activate. CreateView builds the view only once, using the value
 * from the model selector at that moment. Later Show calls reactivate that same view. The region
 * is looked up by name on every access, and Dispose removes the view from it.
 */
using System;
using System.Windows.Input;

using Microsoft.Practices.Composite.Regions;
using Unity;

using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Composite.Views;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Presentation
{
    public class Presenter
    {
        public Presenter(string regionName, Func<object> modelSelector)
        {
            RegionName = regionName;
            ModelSelector = modelSelector;
        }

        [Dependency]
        public IViewFactory ViewFactory { get; set; }

        [Dependency]
        public ICommandProvider CommandProvider { get; set; }

        public string RegionName { get; private set; }

        public IRegion Region
        {
            // The region is resolved through the region manager on each access, so a region
            // registered after construction is still found.
            get { return RegionManager.Regions[RegionName]; }
        }

        public object Model
        {
            // The selector is called on each read, so the model can change between reads.
            get { return ModelSelector(); }
        }

        public Func<object> ModelSelector { get; private set; }

        public object View { get; private set; }

        [Dependency]
        public IRegionManager RegionManager { get; set; }

        public ICommand Show
        {
            get
            {
                // Show runs CreateView before Activate, which ensures the view exists and is in
                // the region before it is activated.
                return CommandProvider.GetCompositeCommand(() => Show, CreateView, Activate);
            }
        }

        public ICommand Activate
        {
            get
            {
                return CommandProvider.Get(() => Activate,
                                           x =>
                                           x.Execute(() => Region.Activate(View)));
            }
        }

        public ICommand Deactivate
        {
            get
            {
                return CommandProvider.Get(() => Deactivate,
                                           x =>
                                           x.Execute(() => Region.Deactivate(View)));
            }
        }

        private ICommand CreateView
        {
            get
            {
                return CommandProvider.Get(() => CreateView,
                                           x =>
                                           x.Execute(() =>
                                           {
                                               // Only the first execution creates and adds the
                                               // view. Later ones keep the existing view, even if
                                               // the model selector now returns a different model.
                                               if (View == null)
                                               {
                                                   object model = Model;
                                                   View = ViewFactory.Create(model);

                                                   Region.Add(View);
                                               }
                                           }));
            }
        }

        public void Dispose()
        {
            Region.Remove(View);
        }
    }
}
