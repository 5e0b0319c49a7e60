/*
 * Stands in for a device connection: every IConnectionManager method here does nothing and
 * IsConnected reports true, so callers see a connected device that accepts and discards each
 * command.
 */
using AmpMonitor.Device.Commands;

namespace AmpMonitor.Device
{
    /// <summary>
    /// Helper to be able to simulate connection devices
    /// </summary>
    public class MockConnectionManager : IConnectionManager
    {
        public void ConnectToDevice(string host, int port)
        {
           
        }

        public void DisconnectFromDevice()
        {

        }

        public void SendCommand(IDeviceCommand commandToSend)
        {
           
        }

        public bool IsConnected
        {
            get { return true; }
        }

        public void SendNowCommand(Commands.IDeviceCommand commandToSendNow)
        {
        }
    }
}
