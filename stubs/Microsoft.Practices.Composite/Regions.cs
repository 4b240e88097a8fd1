// Replaces Prism 2's Microsoft.Practices.Composite.Regions IRegionManager, IRegion and their classes (only the members the
// code uses), with regions that keep their views in memory.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Composite.Regions
{
    public interface IRegionManager
    {
        IRegionCollection Regions { get; }
    }

    public interface IRegionCollection
    {
        IRegion this[string regionName] { get; }
    }

    public interface IRegion
    {
        /// <summary>
        /// The views added and not yet removed, in the order they were added.
        /// </summary>
        IEnumerable<object> Views { get; }

        void Add(object view);

        void Remove(object view);

        void Activate(object view);

        void Deactivate(object view);
    }

    public class Region : IRegion
    {
        private readonly List<object> _views = new List<object>();
        private readonly List<object> _activeViews = new List<object>();

        public IEnumerable<object> Views
        {
            get { return _views.ToArray(); }
        }

        public IEnumerable<object> ActiveViews
        {
            get { return _activeViews.ToArray(); }
        }

        public void Add(object view)
        {
            _views.Add(view);
        }

        public void Remove(object view)
        {
            Deactivate(view);
            _views.Remove(view);
        }

        public void Activate(object view)
        {
            if (!_views.Contains(view))
            {
                throw new ArgumentException("The view is not in this region.", "view");
            }

            if (!_activeViews.Contains(view))
            {
                _activeViews.Add(view);
            }
        }

        public void Deactivate(object view)
        {
            _activeViews.Remove(view);
        }
    }

    /// <summary>
    /// Gives one region per name, made on first use.
    /// </summary>
    public class RegionManager : IRegionManager, IRegionCollection
    {
        private readonly Dictionary<string, IRegion> _regions = new Dictionary<string, IRegion>();

        public IRegionCollection Regions
        {
            get { return this; }
        }

        public IRegion this[string regionName]
        {
            get
            {
                IRegion region;
                if (!_regions.TryGetValue(regionName, out region))
                {
                    region = new Region();
                    _regions.Add(regionName, region);
                }

                return region;
            }
        }
    }
}
