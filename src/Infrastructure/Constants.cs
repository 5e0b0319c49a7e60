/*
 * Holds one compile-time constant, the port number used for the device.
 */
namespace AmpMonitor.Infrastructure
{
	public class Constants
	{
		public const int DevicePort = 49152;	//C000
	}
}
