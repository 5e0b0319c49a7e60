/*
 * Holds the network card's IP address, MAC address and firmware text for the system page. The
 * constructor subscribes to every HmiMessage on the device bus and Handle routes each reply by its
 * command echo into a property or into the four-part firmware array. GetValues sends the queries
 * whose replies arrive there. UpdateIpAddress sends a new address as two set commands, or
 * re-queries the device when the typed address is invalid.
 */
namespace AmpMonitor.Features.SystemPage
{
    using System;
    using System.Reactive;
    using System.Reactive.Linq;
    using Device.Commands;
    using Events;
    using Infrastructure;

    public class CobraNetDataView
    {
        #region Public Members

        public virtual ViewProperty<string> IpAddress { get; private set; }
        public virtual ViewProperty<string> MacAddress { get; private set; }

        public virtual ViewProperty<string> FirmwareInfo { get; private set; }

        #endregion
        #region Constructors

        public CobraNetDataView()
        {
            IpAddress = new ViewProperty<string>();
            MacAddress = new ViewProperty<string>();
            FirmwareInfo = new ViewProperty<string>();

            mInitialized = true;

            // Do runs Handle for each message; the empty Subscribe is what starts the flow, for
            // the object's whole life.
            DeviceMessageBus.AsObservable<HmiMessage>()
                .Do(Handle)
                .Subscribe();
        }

        #endregion
        #region Message Handlers

        private void Handle(HmiMessage info)
        {
            // Echo names must match exactly, including case; any other echo changes no field.
            switch (info.CommandEcho)
            {
                case "ipMonCurrentIP":
                    IpAddress.UpdateValue = info.Data;
                    break;
                case "ifPhysAddress":
                    // The MAC address is stored upper-cased whatever case the device returns.
                    MacAddress.UpdateValue = info.Data.ToUpperInvariant();
                    break;
                case "firmwareMajorVersion":
                    mFirmwareData[0] = info.Data;
                    break;
                case "firmwareMinorVersion":
                    mFirmwareData[1] = info.Data;
                    break;
                case "firmwareProtocolVersion":
                    mFirmwareData[2] = info.Data;
                    break;
                case "firmwareHardwarePlatform":
                    mFirmwareData[3] = info.Data;
                    break;
            }

            // Runs after every message, so the firmware text is rebuilt even for unrelated
            // replies.
            SetFirmwareInfo();
        }
        #endregion

        private void SetFirmwareInfo()
        {
            // Parts not yet received print as empty text: with only a major version of "2" the
            // line reads "Firmware Version : .2.   Processor : ". The order shown is protocol,
            // major, minor.
            FirmwareInfo.UpdateValue = $"Firmware Version : {mFirmwareData[2]}.{mFirmwareData[0]}.{mFirmwareData[1]}   Processor : {mFirmwareData[3]}";

        }

        #region Get_Values

        public void GetValues()
        {
            if (mInitialized == false)
            {
                return;
            }

            // These calls only send queries; the answers reach the properties later through
            // Handle.
            CommandBus.Execute(new FirmwareMajorVersionCommand());
            CommandBus.Execute(new FirmwareMinorVersionCommand());
            CommandBus.Execute(new FirmwareProtocolVersionCommand());
            CommandBus.Execute(new FirmwareHardwarePlatformCommand());

            CommandBus.Execute(new IpMonCurrentIPCommand());
            CommandBus.Execute(new IfPhysAddressCommand());
        }

        #endregion
        public void UpdateIpAddress()
        {
            var octect = IpAddress.Value.Split('.');

            if (octect.Length != 4)
            {
                return;
            }

            if (ValidateIpAddress(octect) == false)
            {
                CommandBus.Execute(new IpMonCurrentIPCommand());
                CommandBus.Execute(new IfPhysAddressCommand());
            }
            else
            {
                byte[] result = new byte[8];
                result[0] = (byte)Convert.ToInt32(octect[0]);
                result[1] = (byte)Convert.ToInt32(octect[1]);
                result[2] = (byte)Convert.ToInt32(octect[2]);
                result[3] = (byte)Convert.ToInt32(octect[3]);
                var resultVal = BitConverter.ToInt64(result, 0);

                var cmd = $"ipMonStaticIP {resultVal}"; // Must set this value to th console can execute the next command.
                CommandBus.Execute(new SimpleHmiSetCommand(cmd));

                cmd = $"ipMonCurrentIP {resultVal}";    // Once it is set then we can change the Current IP Address.
                CommandBus.Execute(new SimpleHmiSetCommand(cmd));
            }
        }

        #region Private Members

        private readonly bool mInitialized;
        private readonly string[] mFirmwareData = new string[4];

        #endregion
        #region Validation
        /// <summary>
        /// An octet must parse as a short and lie within 0 to 255.
        /// </summary>
        private static bool ValidateOctect(string octect)
        {
            short result;

            return Int16.TryParse(octect, out result) && result >= 0 && result <= 255;
        }
        private static bool ValidateIpAddress(string[] ipaddress)
        {
            if (ipaddress.Length != 4)
            {
                return false;
            }

            return (ValidateOctect(ipaddress[0]) && ValidateOctect(ipaddress[1]) && ValidateOctect(ipaddress[2]) && ValidateOctect(ipaddress[3]));
        }
        #endregion
    }
}
