/*
 * The two link states; Disconnected, the value 0, is the enum's default.
 */
namespace AmpMonitor.Model
{
    public enum ConnectionStateEnum
    {
        Disconnected,
        Connected
    }
}
