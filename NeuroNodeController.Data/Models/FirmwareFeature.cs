/*
 * Answers whether a firmware series supports a feature by comparing it with a minimum series. The
 * >= tests compare the enum's underlying values, so they depend on the order in which
 * FirmwareVersionSeries declares its members. Reordering that enum changes every answer here.
 */
namespace NeuroNodeController.Data.Models
{
    public static class FirmwareFeature
    {
        public static bool SupportsAccelSwitching(FirmwareVersionSeries firmwareVersionSeries)
        {
            return firmwareVersionSeries >= FirmwareVersionSeries.K;
        }

        public static bool SupportsAdvancedSwitching(FirmwareVersionSeries firmwareVersionSeries)
        {
            // This has the same cutoff as SupportsSwitchTracing, so the two always give the same
            // answer.
            return firmwareVersionSeries >= FirmwareVersionSeries.L;
        }

        public static bool SupportsSwitchTracing(FirmwareVersionSeries firmwareVersionSeries)
        {
            return firmwareVersionSeries >= FirmwareVersionSeries.L;
        }
    }
}
