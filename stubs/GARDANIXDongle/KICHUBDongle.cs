// Plain stand-in for the USB licence dongle device (GARDANIXDongle.KICHUBDongle), which is absent here.
// It always reports no dongle: Licence false, zero user and oven counts, no licence mode.
// Nothing (key, setting, date, flag or environment variable) changes that.
namespace GARDANIXDongle
{
    public class KICHUBDongle
    {
        public GardanixHubOption IsGardanixHub()
        {
            return new GardanixHubOption();
        }
    }

    /// <summary>
    /// Licence options read from the dongle; all members keep their default values.
    /// </summary>
    public struct GardanixHubOption
    {
        public bool Licence { get; }
        public bool ProfileOnly { get; }
        public int NumberOfUser { get; }
        public int NumberOfOven { get; }
    }
}
