/*
 * Parses a raw device reply into an AuxillaryMessage and publishes it on DeviceMessageBus.
 */
using System;
using AmpMonitor.Events;
using AmpMonitor.Infrastructure;

namespace AmpMonitor.Device.Responses
{
    public class AuxillaryResponse
    {
        public AuxillaryResponse(ResponseData response)
        {
            // For "A012hello  ", Command is 12 and Data is "hello". RawData needs at least four
            // characters.
            var message = new AuxillaryMessage
            {
                Command = Convert.ToInt32(response.RawData.Substring(1, 3)),
                Data = response.RawData.Substring(4, response.RawData.Length - 4).TrimEnd()
            };
			DeviceMessageBus.Send( message );
      }
    }
}
