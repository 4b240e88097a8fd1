/*
 * The states a progress source reports through StateChanged.
 */
namespace ApplicationFramework.Utilities.Status
{
    public enum ProgressState
    {
        Idle,
        Busy,
        Locating
    }
}
