/*
 * Holds the settings key recording whether the intro flow has been completed.
 */
namespace Bradatro.Business.Contracts
{
    public static class SettingsNames
    {
        public const string HasGoneThroughIntroFlowSettingName = "FirstUx.HasGoneThroughIntroFlow";
    }
}
