// Replaces Prism 2's Microsoft.Practices.Composite.Presentation.Regions SelectorRegionAdapter and ItemsControlRegionAdapter.
// The code only resolves them from the container and hands them to its region adapter registry.
namespace Microsoft.Practices.Composite.Presentation.Regions
{
    /// <summary>
    /// Adapter for regions hosted by a Selector.
    /// </summary>
    public class SelectorRegionAdapter
    {
    }

    /// <summary>
    /// Adapter for regions hosted by an ItemsControl.
    /// </summary>
    public class ItemsControlRegionAdapter
    {
    }
}
