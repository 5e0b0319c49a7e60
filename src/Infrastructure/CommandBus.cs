/*
 * Static front end that resolves the IConnectionManager from IoC on every call and forwards
 * connect, disconnect and send requests to it.
 */
using System;
using AmpMonitor.Device;
using AmpMonitor.Device.Commands;

namespace AmpMonitor.Infrastructure
{
    public class CommandBus
    {
        public static void SetConnection(string host, int port)
        {
            IoC.Resolve<IConnectionManager>().ConnectToDevice(host, port);
        }

        public static void ClearConnection()
        {
            IoC.Resolve<IConnectionManager>().DisconnectFromDevice();
        }

        public static void Execute(IDeviceCommand commandToSend)
        {
            IoC.Resolve<IConnectionManager>().SendCommand(commandToSend);
        }

        /// <summary>
        /// Commands go out one at a time in array order; an exception from one stops the rest.
        /// </summary>
        public static void Execute(params IDeviceCommand[] commandsToSend)
        {
            Array.ForEach(commandsToSend, Execute);
        }
    }
}
