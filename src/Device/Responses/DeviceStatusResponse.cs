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
        private const int DataPosition = 3;

        #endregion

        private class VccTable
        {
            public double MultFactor;

            public int Offset;
        }

        public DeviceStatusResponse(ResponseData response)
        {
            // The first three characters of the reply are skipped; only the remainder is decoded.
            int length = response.RawData.Length - DataPosition;

            ProcessAmpStatusResponse(response.RawData.Substring(DataPosition, length));
        }

        /// <summary>
        ///     Process the entire Device Status response
        /// </summary>
        /// <param name="statusResponse"></param>
        private void ProcessAmpStatusResponse(string statusResponse)
        {
            VccTable[] voltageTable =
            {
                new VccTable {MultFactor = 0.0405, Offset = 23},
                new VccTable {MultFactor = 0.0544, Offset = 30},
                new VccTable {MultFactor = 0.0768, Offset = 42},
                new VccTable {MultFactor = 0.1536, Offset = 84},
                new VccTable {MultFactor = 0.2150, Offset = 116}
            };

            // A single hex digit is shifted up a nibble by appending "0", so "3" decodes as 0x30 =
            // 48 before ActiveModules reads it.
            string numModulesActive = statusResponse.Substring(0, 1);
            int moduleValue = ConvertFrom(numModulesActive + "0");

            var moduleData = new ActiveModules(moduleValue);

            string test = statusResponse.Substring(1, 12);

            // Byte order is swapped before the power fields are sliced, so the offsets below index
            // the swapped string.
            string egg = SwapBytes(test);

            string fiveVolt = egg.Substring(0, 2);
            // For example, a raw byte of 0x64 (100) gives 100 * 0.007 + 4.0 = 4.7 V.
            double fiveVVal = ConvertFrom(fiveVolt)*0.007 + 4.0;

            string fifteenVolt = egg.Substring(2, 2);
            // For example, a raw byte of 0x64 (100) gives 100 * 0.021 + 12.0 = 14.1 V.
            double fifteenVVal = ConvertFrom(fifteenVolt)*0.021 + 12.0;

            string modelOption = egg.Substring(6, 2);
            int option = ConvertFrom(modelOption);

            VccTable selectedElement = null;
            // The model option picks the Vcc scale; several option codes share the same table
            // entry.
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

            // Any option code not listed leaves Vcc reported as 0.
            double vccVal = 0;
            if (selectedElement != null)
            {
                // For example, option 1 with a raw byte of 0x64 (100) gives 100 * 0.0405 + 23 =
                // 27.05.
                vccVal = ConvertFrom(egg.Substring(4, 2))*selectedElement.MultFactor + selectedElement.Offset;
            }

            string iegg = egg.Substring(10, 2);
            // The raw byte is taken as the temperature plus 10.
            var ampTemp = (int) (ConvertFrom(iegg) - 10);

            var powerEvent = new PowerSupplyMessage
            {
                Temperature = ampTemp,
                FiveVolt = fiveVVal,
                FifteenVolt = fifteenVVal,
                Vcc = vccVal
            };

            DeviceMessageBus.Send(powerEvent);

            // Fault flags are two single hex digits taken from the unswapped string, each tested
            // bit by bit.
            int aegg = ConvertFrom(statusResponse.Substring(13, 1));
            int begg = ConvertFrom(statusResponse.Substring(14, 1));

            // Each flag holds its masked bit value (0, 1, 2, 4 or 8), not 0 or 1, so nonzero means
            // set.
            var fault = new FaultStatusMessage
            {
                OvrVol = aegg & 2,
                OvrCur = aegg & 1,
                LocalRemote = aegg & 4,
                Rs485Comm = aegg & 8,
                StandBy = begg & 1
            };

            DeviceMessageBus.Send(fault);

            int total = moduleData.GetTotalActiveModules();

            // Each module takes 6 characters starting at offset 15: 2 for temperature, then 4
            // status digits.
            for (int i = 0; i < total; i++)
            {
                string segeg = statusResponse.Substring(15 + i*6, 2);

                // The loop index is cast directly to Module, so modules are assumed to be reported
                // in enum order.
                var module = (Module) i;

                var mtp = new ModuleTemperatureMessage
                {
                    Module = module,
                    Temperature = (ConvertFrom(SwapBytes(segeg)) - 10)
                };

                DeviceMessageBus.Send(mtp);

                // The status digits follow the module's 2 temperature characters.
                int modulePosition = 17 + i*6;

                int deegg = ConvertFrom(statusResponse.Substring(modulePosition, 1));
                int eegg = ConvertFrom(statusResponse.Substring(modulePosition + 1, 1));
                int feegg = ConvertFrom(statusResponse.Substring(modulePosition + 2, 1));
                int geegg = ConvertFrom(statusResponse.Substring(modulePosition + 3, 1));

                var status = new ModuleStatusMessage
                {
                    MessageModule = module,
                    DC1 = deegg & 1,
                    DC2 = deegg & 2,
                    Clip1 = eegg & 1,
                    Clip2 = eegg & 2,
                    SC1 = deegg & 4,
                    SC2 = deegg & 8,
                    Mute1 = geegg & 1,
                    Mute2 = geegg & 2,
                    HPF1 = feegg & 1,
                    HPF2 = feegg & 2,
                    Bridged = feegg & 4
                };

                DeviceMessageBus.Send(status);
            }
        }
    }
}
