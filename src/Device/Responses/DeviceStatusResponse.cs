/*
 * Decodes a device status reply into power-supply, fault and per-module readings and publishes
 * each as a message on DeviceMessageBus. The constructor strips a fixed-length header and passes
 * the rest to ProcessAmpStatusResponse, which reads fields at fixed character offsets. The power
 * fields are passed through SwapBytes before their offsets are applied, while the fault, standby
 * and module fields are read from the unswapped text. Messages go out in a fixed order: one power
 * message, one fault message, then a temperature and a status message for each active module.
 */
using AmpMonitor.Events;
using AmpMonitor.Infrastructure;
using AmpMonitor.Model;

namespace AmpMonitor.Device.Responses
{
    public class DeviceStatusResponse : ParseBase
    {
        #region Constants

        private const double AmpTempDivisor = 3.8;
        private const double V5Divisor = 0.072;
        private const double V15Divisor = 0.216;
        private const double VccDivisor = 11.0;
        private const int NumberOfAmpModels = 5;
        /// <summary>
        /// Number of leading characters of RawData skipped before any field is read; every offset
        /// below counts from the end of this header.
        /// </summary>
        private const int DataPosition = 3;

        #endregion

        /// <summary>
        /// Pairs the scale factor and offset that turn the raw Vcc field into volts for one group
        /// of model option codes.
        /// </summary>
        private class VccTable
        {
            public double MultFactor;

            public int Offset;
        }

        public DeviceStatusResponse(ResponseData response)
        {
            // RawData shorter than DataPosition makes Substring throw; a reply of exactly that
            // length leaves an empty body, and the first Substring in ProcessAmpStatusResponse
            // then throws.
            int length = response.RawData.Length - DataPosition;

            ProcessAmpStatusResponse(response.RawData.Substring(DataPosition, length));
        }

        /// <summary>
        ///     Process the entire Device Status response
        /// </summary>
        /// <param name="statusResponse"></param>
        private void ProcessAmpStatusResponse(string statusResponse)
        {
            // Indexes 0 to 4 are chosen by the model option switch below; for example, a converted
            // Vcc reading of 100 with option 1 gives 100 × 0.0405 + 23 = 27.05.
            VccTable[] voltageTable =
            {
                new VccTable {MultFactor = 0.0405, Offset = 23},
                new VccTable {MultFactor = 0.0544, Offset = 30},
                new VccTable {MultFactor = 0.0768, Offset = 42},
                new VccTable {MultFactor = 0.1536, Offset = 84},
                new VccTable {MultFactor = 0.2150, Offset = 116}
            };

            string numModulesActive = statusResponse.Substring(0, 1);
            // The single module-count character is padded with a trailing "0" before conversion;
            // the count returned by GetTotalActiveModules then bounds the module loop at the end.
            int moduleValue = ConvertFrom(numModulesActive + "0");

            var moduleData = new ActiveModules(moduleValue);

            // Offsets into swappedPower refer to the text after SwapBytes, not to statusResponse.
            string powerFields = statusResponse.Substring(1, 12);

            string swappedPower = SwapBytes(powerFields);

            string fiveVolt = swappedPower.Substring(0, 2);
            // A converted value of 100 gives 100 × 0.007 + 4.0 = 4.7.
            double fiveVVal = ConvertFrom(fiveVolt)*0.007 + 4.0;

            string fifteenVolt = swappedPower.Substring(2, 2);
            // A converted value of 100 gives 100 × 0.021 + 12.0 = 14.1.
            double fifteenVVal = ConvertFrom(fifteenVolt)*0.021 + 12.0;

            string modelOption = swappedPower.Substring(6, 2);
            int option = ConvertFrom(modelOption);

            VccTable selectedElement = null;
            // Option codes not listed leave selectedElement null, and Vcc is then reported as 0
            // instead of throwing; 8, 16 and 0x41 to 0x50 share entry 3, and 0x81 to 0x90 share
            // entry 4.
            switch (option)
            {
                case 1:
                    selectedElement = voltageTable[0];
                    break;
                case 2:
                    selectedElement = voltageTable[1];
                    break;
                case 4:
                    selectedElement = voltageTable[2];
                    break;
                case 8:
                case 16:
                case 0x41:
                case 0x42:
                case 0x44:
                case 0x48:
                case 0x50:
                    selectedElement = voltageTable[3];
                    break;
                case 0x81:
                case 0x82:
                case 0x84:
                case 0x88:
                case 0x90:
                    selectedElement = voltageTable[4];
                    break;
            }

            double vccVal = 0;
            if (selectedElement != null)
            {
                vccVal = ConvertFrom(swappedPower.Substring(4, 2))*selectedElement.MultFactor + selectedElement.Offset;
            }

            string ampTempByte = swappedPower.Substring(10, 2);
            // The reading is offset by 10, so 35 reports 25, and readings under 10 go negative.
            var ampTemp = ConvertFrom(ampTempByte) - 10;

            var powerEvent = new PowerSupplyMessage
            {
                Temperature = ampTemp,
                FiveVolt = fiveVVal,
                FifteenVolt = fifteenVVal,
                Vcc = vccVal
            };

            DeviceMessageBus.Send(powerEvent);

            // These single characters come from statusResponse itself, right after the twelve
            // power characters, not from the swapped text.
            int faultFlags = ConvertFrom(statusResponse.Substring(13, 1));
            int standbyFlags = ConvertFrom(statusResponse.Substring(14, 1));

            // Each field keeps the masked bit rather than 0 or 1: OvrVol is 0 or 2, LocalRemote 0
            // or 4, Rs485Comm 0 or 8.
            var fault = new FaultStatusMessage
            {
                OvrVol = faultFlags & 2,
                OvrCur = faultFlags & 1,
                LocalRemote = faultFlags & 4,
                Rs485Comm = faultFlags & 8,
                StandBy = standbyFlags & 1
            };

            DeviceMessageBus.Send(fault);

            int total = moduleData.GetTotalActiveModules();

            // Each module takes six characters from offset 15: two for temperature, then four
            // one-character flag fields; for index 1 the temperature is at 21–22 and the flags at
            // 23–26.
            for (int i = 0; i < total; i++)
            {
                string moduleTempField = statusResponse.Substring(15 + i*6, 2);

                // The loop index is cast straight to Module, so module order in the reply follows
                // the enum's numeric values.
                var module = (Module) i;

                // The two temperature characters are swapped on their own before conversion, then
                // offset by 10 like the amplifier temperature.
                var temperature = new ModuleTemperatureMessage
                {
                    Module = module,
                    Temperature = (ConvertFrom(SwapBytes(moduleTempField)) - 10)
                };

                DeviceMessageBus.Send(temperature);

                int modulePosition = 17 + i*6;

                int dcShortFlags = ConvertFrom(statusResponse.Substring(modulePosition, 1));
                int clipFlags = ConvertFrom(statusResponse.Substring(modulePosition + 1, 1));
                int highPassBridgeFlags = ConvertFrom(statusResponse.Substring(modulePosition + 2, 1));
                int muteFlags = ConvertFrom(statusResponse.Substring(modulePosition + 3, 1));

                // As with the fault flags, each field holds the masked bit value; DC and
                // short-circuit bits share one character, and Bridged shares one with the two
                // high-pass bits.
                var status = new ModuleStatusMessage
                {
                    MessageModule = module,
                    DC1 = dcShortFlags & 1,
                    DC2 = dcShortFlags & 2,
                    Clip1 = clipFlags & 1,
                    Clip2 = clipFlags & 2,
                    SC1 = dcShortFlags & 4,
                    SC2 = dcShortFlags & 8,
                    Mute1 = muteFlags & 1,
                    Mute2 = muteFlags & 2,
                    HPF1 = highPassBridgeFlags & 1,
                    HPF2 = highPassBridgeFlags & 2,
                    Bridged = highPassBridgeFlags & 4
                };

                DeviceMessageBus.Send(status);
            }
        }
    }
}
