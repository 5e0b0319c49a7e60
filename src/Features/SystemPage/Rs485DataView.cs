/*
 * Exposes the device's RS-485 bridge, address, port mode and MAC address as view properties and
 * keeps them in step with the device. GetValues sends four query commands; the HmiMessage replies
 * arrive in Handle, matched by CommandEcho, which fills the properties and mirrors bridge, address
 * and port mode into the DspProcessor singleton. The Update methods send edited values as set
 * commands, and for address and port mode follow them with a get so the reply flows back through
 * Handle. Bridge values are held as indexes and translated by GetBridgeIndex and GetBridgeValue on
 * the way in and out.
 */
using System;
using System.Reactive.Linq;
using AmpMonitor.Device;
using AmpMonitor.Device.Commands;
using AmpMonitor.Device.DspElements;
using AmpMonitor.Events;
using AmpMonitor.Infrastructure;

namespace AmpMonitor.Features.SystemPage
{
    public class Rs485DataView
    {
        public Rs485DataView()
        {
            BridgeStatus = new ViewProperty<int>();
            Address = new ViewProperty<string>();
            PortMode = new ViewProperty<int>();
            MacAddress = new ViewProperty<string>();

            // The subscription is made in the constructor, so replies are handled from the moment
            // the view exists.
            DeviceMessageBus.AsObservable<HmiMessage>().Do(Handle).Subscribe();
        }

        public virtual ViewProperty<int> BridgeStatus { get; private set; }

        public virtual ViewProperty<string> Address { get; private set; }

        public virtual ViewProperty<int> PortMode { get; private set; }

        public virtual ViewProperty<string> MacAddress { get; private set; }

        public void GetValues()
        {
            CommandBus.Execute(new Rs485BridgeCommand(), 
                new Rs485AddressCommand(),
                new Rs485MasterCommand(),
                new serialTxMacCommand());
        }

        private void Handle(HmiMessage info)
        {
            // Echoes not listed here change nothing.
            switch (info.CommandEcho)
            {
                case "rs485Bridge":
                    // Convert.ToInt32 throws FormatException on non-numeric data; the device value
                    // is turned into an index before it is stored.
                    BridgeStatus.UpdateValue = GetBridgeIndex(Convert.ToInt32(info.Data));
                    DspProcessor.GetInstance().Rs485Bridge = BridgeStatus.Value;
                    break;
                case "rs485Address":
                    // Update485Address mirrors the address into DspProcessor and returns it
                    // unchanged.
                    Address.UpdateValue = Update485Address(info.Data);
                    break;
                case "rs485Master":
                    PortMode.UpdateValue = Convert.ToInt32(info.Data);
                    DspProcessor.GetInstance().Rs485Master = PortMode.Value;
                    break;
                case "serialTxMAC":
                    MacAddress.UpdateValue = CorrectMacAddressFormat(info.Data);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        ///     Updates the value and the DspProcessor
        /// </summary>
        private static string Update485Address(string value)
        {
            DspProcessor.GetInstance().Rs485Address = value;
            return value;
        }

        /// <summary>
        ///     Formats each part of a six-part MAC address as two hex digits
        /// </summary>
        private static string CorrectMacAddressFormat(string currentFormat)
        {
            string[] split = currentFormat.Split(':');

            // Text without exactly six colon-separated parts is returned as received.
            if (split.Length != 6) return currentFormat;

            // Each part is parsed as hex and written with at least two uppercase digits, so
            // "a:1b:3:4:5:6" becomes "0A:1B:03:04:05:06"; a non-hex part makes int.Parse throw.
            return string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}",
                ConvertFrom(split[0]),
                ConvertFrom(split[1]),
                ConvertFrom(split[2]),
                ConvertFrom(split[3]),
                ConvertFrom(split[4]),
                ConvertFrom(split[5]));
        }

        private static int ConvertFrom(string hexString)
        {
            // Accepts hex digits in either case without a 0x prefix; empty or invalid text throws
            // FormatException.
            return int.Parse(hexString, System.Globalization.NumberStyles.HexNumber,
                System.Globalization.CultureInfo.InvariantCulture);

        }

        /// <summary>
        ///     Sends the device the new value
        /// </summary>
        public void UpdateBridgeStatus()
        {
            const string command = "rs485Bridge";
            // The selected index is translated back to the device value before sending; unlike the
            // address and port mode setters, no get follows.
            string message = string.Format("{0} {1}", command, GetBridgeValue(BridgeStatus.Value));
            CommandBus.Execute(new SimpleHmiSetCommand(message));
            DspProcessor.GetInstance().Rs485Bridge = BridgeStatus.Value;
        }

        /// <summary>
        ///     Sends the device the new value and then requests to see if it was the same
        /// </summary>
        public void UpdateAddress()
        {
            const string command = "rs485Address";
            string dataValue = Address.Value;
            string message = string.Format("{0} {1}", command, dataValue);
            // The get after the set brings the device's stored value back through Handle,
            // replacing the field.
            CommandBus.Execute(new SimpleHmiSetCommand(message),
                new SimpleHmiGetCommand(command));

            // DspProcessor takes the entered address at once, before the device replies.
            Update485Address(dataValue);
        }

        /// <summary>
        ///     Sends the device the new value and then requests to see if it was the same
        /// </summary>
        public void UpdatePortMode()
        {
            const string command = "rs485Master";
            string message = string.Format("{0} {1}", command, PortMode.Value);
            CommandBus.Execute(new SimpleHmiSetCommand(message),
                new SimpleHmiGetCommand(command));
            DspProcessor.GetInstance().Rs485Master = PortMode.Value;
        }

        /// <summary>
        ///     Sets the serialTxMAC and serialRxMAC to the formatted MacAddress entered
        /// </summary>
        public void UpdateMacAddress()
        {
            string[] split = MacAddress.Value.Split(':');

            // On bad input the device's MAC address is requested again, so the field shows it
            // rather than the rejected text.
            if (split.Length != 6)
            {
                CommandBus.Execute(new serialTxMacCommand());
                return;
            }

            // Parts are swapped in pairs and twelve "0" characters appended, so
            // "AA:BB:CC:DD:EE:FF" becomes "BBAADDCCFFEE000000000000"; the parts are not checked as
            // hex here.
            string data = split[1] + split[0] + split[3] + split[2] + split[5] + split[4] +
                          new System.Text.StringBuilder(12).Insert(0, "0", 12);
            const string command = "serialTxMAC";

            string message = string.Format("{0} {1}", command, data);

            CommandBus.Execute(new SimpleHmiSetCommand(message));

            // The same data is written as the receive MAC; neither write is followed by a get.
            const string command2 = "serialRxMAC";

            string message2 = string.Format("{0} {1}", command2, data);

            CommandBus.Execute(new SimpleHmiSetCommand(message2));
        }

        /// <summary>
        /// Device values 0 and 1 both map to index 0; higher values shift down by one, so 3 becomes
        /// index 2.
        /// </summary>
        private static int GetBridgeIndex(int bridge)
        {
            if (bridge == 0) return 0;
            return bridge - 1;
        }

        /// <summary>
        /// Reverses GetBridgeIndex for nonzero indexes, so index 2 sends 3, while index 0 sends 0.
        /// </summary>
        private static int GetBridgeValue(int index)
        {
            if (index == 0) return 0;
            return index + 1;
        }
    }
}
