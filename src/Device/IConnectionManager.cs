/*
 * Contract for connecting to the device by host and port, sending commands and disconnecting.
 */
using AmpMonitor.Device.Commands;

namespace AmpMonitor.Device
{
    public interface IConnectionManager
    {
        void ConnectToDevice(string host, int port);

        void DisconnectFromDevice();

        void SendCommand(IDeviceCommand commandToSend);

        bool IsConnected { get; }
    }
}
