/*
 * Keeps the device's IP and MAC address as view properties. GetValues asks the device for both
 * through the command bus, and matching AuxillaryMessage replies fill the properties.
 * UpdateIpAddress checks the edited dotted address and sends it with spaces between the parts. An
 * invalid entry instead requests the current values again, so the field is refreshed from the
 * device.
 */
namespace AmpMonitor.Features.SystemPage
{
    using System;
    using System.Reactive.Linq;
    using AmpMonitor.Events;
    using AmpMonitor.Device.Commands;
    using AmpMonitor.Infrastructure;

    public class EthernetDataView
    {
        public EthernetDataView()
        {
            IpAddress = new ViewProperty<string>();
            MacAddress = new ViewProperty<string>();
            DeviceMessageBus.AsObservable<AuxillaryMessage>().Do(Handle).Subscribe();
        }

        public virtual ViewProperty<string> IpAddress { get; private set; }

        public virtual ViewProperty<string> MacAddress { get; private set; }

        private void Handle(AuxillaryMessage info)
        {
            // Other auxiliary commands are ignored here.
            switch (info.Command)
            {
                case AuxillaryCommands.IpAddress:
                    IpAddress.UpdateValue = info.Data;
                    break;
                case AuxillaryCommands.MacAddress:
                    // The MAC address is shown in upper case whatever case the device sends.
                    MacAddress.UpdateValue = info.Data.ToUpperInvariant();
                    break;
            }
        }

        public void GetValues()
        {
            CommandBus.Execute(new AuxCommand(AuxillaryCommands.IpAddress));
            CommandBus.Execute(new AuxCommand(AuxillaryCommands.MacAddress));
        }

        public void UpdateIpAddress()
        {
            var ipArray = this.IpAddress.Value.Split('.');

            if (!ValidateIpAddress(ipArray))
            {
                this.GetValues();
                return;
            }

            // Example: the four parts a.b.c.d are sent as "a b c d".
            var ipAddress = string.Format("{0} {1} {2} {3}", ipArray[0], ipArray[1], ipArray[2], ipArray[3]);
            CommandBus.Execute(new AuxCommand(AuxillaryCommands.SetIpAddress, ipAddress));
        }

        private static bool ValidateOctect(string octect)
        {
            short value;

            // short.TryParse accepts a leading sign and surrounding whitespace; the range check
            // then rejects negatives and anything above 255.
            if (short.TryParse(octect, out value))
            {
                if(value >= 0 && value <= 255)
                {
                    return true;
                }
            }
            return false;       
        }

        private static bool ValidateIpAddress(string[] ipaddress)
        {
            // Requires exactly four dot-separated parts, so "1.2.3" and "1.2.3.4.5" fail.
            if(ipaddress.Length != 4)
            {
                return false;
            }

            if(ValidateOctect(ipaddress[0]) && ValidateOctect(ipaddress[1]) && ValidateOctect(ipaddress[2]) && ValidateOctect(ipaddress[3]))
            {
                return true;
            }
            return false;
        }
    }
}
