/*
 * A command only has to supply the bytes to send.
 */
using System.Collections.Generic;

namespace AmpMonitor.Device.Commands
{
    public interface IDeviceCommand
    {
        IEnumerable<byte> CommandData { get; }
    }
}
