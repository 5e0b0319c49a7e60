/*
 * Parses a signal status reply and publishes one ModuleSignalMessage per active module on the
 * device message bus.
 */
using AmpMonitor.Events;
using AmpMonitor.Infrastructure;
using AmpMonitor.Model;

namespace AmpMonitor.Device.Responses
{
    public class SignalResponse : ParseBase
    {
        const int LengthPosition = 3;
        const int LengthSize = 2;
        const int DataPosition = 5;

        public SignalResponse(ResponseData response)
        {
            // Two hex characters at offset 3 give the payload length, and the payload starts right
            // after them at offset 5; "0A" there takes ten characters.
            int length = ConvertFrom(response.RawData.Substring(LengthPosition, LengthSize));
            ParseSignalResponse(response.RawData.Substring(DataPosition, length));
        }

        private void ParseSignalResponse(string signalResponse)
        {
            string swappedSignal = SwapBytes(signalResponse);

            // After pair swapping, the first two hex characters hold the active module value.
            var activeModules = new ActiveModules(ConvertFrom(swappedSignal.Substring(0, 2)));

            for (int i = 0; i < activeModules.GetTotalActiveModules(); i++)
            {
                var message = new ModuleSignalMessage(swappedSignal, (Module) i, activeModules);

                DeviceMessageBus.Send(message);
            }
        }
    }
}
