/*
 * The two connection changes a listener can be told about.
 */
namespace AmpMonitor.Events
{
    public enum ConnectionEventType
    {
        Connected,
        Disconnected
    }
}
