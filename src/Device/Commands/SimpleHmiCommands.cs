/*
 * Defines fixed device commands, each of which rebuilds its CommandData on every read. Most query
 * one named value through CreateHmiReadCommand: system description, RS-485 settings, MAC and IP
 * addresses, firmware versions, error code and count, and a front-panel status value.
 * DisconnectCommand, the four preset recalls and PresetCommand send a raw string through
 * EncodeCommand instead. CobraNetStatusDataView switches on the same strings errorCode and
 * errorCount in the replies it handles.
 */
using System.Collections.Generic;

using AmpMonitor.Infrastructure;

namespace AmpMonitor.Device.Commands
{
    /// <summary>
    /// Asks for the name of the device
    /// </summary>
    public class SysDescCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        { 
            get
            {
                return CreateHmiReadCommand("sysDescr");
            }
        }
    }

    /// <summary>
    /// Used to insure that the State machine will always go to the Disconnected State.
    /// </summary>
    public class DisconnectCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        { 
            get
            {
                // Sent as the bare string "7" rather than built through CreateHmiReadCommand like
                // the queries.
                return EncodeCommand("7");
            }
        }
    }


    /// <summary>
    /// The three RS-485 commands differ only in the variable name they read.
    /// </summary>
    public class Rs485BridgeCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        { 
            get
            {
                return CreateHmiReadCommand("rs485Bridge");
            }
        }
    }

    public class Rs485AddressCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        { 
            get
            {
                return CreateHmiReadCommand("rs485Address");
            }
        }
    }

    public class Rs485MasterCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        { 
            get
            {
                return CreateHmiReadCommand("rs485Master");
            }
        }
    }
    
    public class serialTxMacCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        { 
            get
            {
                // The name sent is fixed by this literal, spelled serialTxMAC; the class name's
                // casing has no effect on it.
                return CreateHmiReadCommand("serialTxMAC");
            }
        }
    }

    public class IpMonCurrentIPCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        { 
            get
            {
                return CreateHmiReadCommand("ipMonCurrentIP");
            }
        }
    }

    public class IfPhysAddressCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        { 
            get
            {
                return CreateHmiReadCommand("ifPhysAddress");
            }
        }
    }

    /// <summary>
    /// Gets the front panel miscellaneous display status bits
    /// </summary>
    public class MiscCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        { 
            get
            {
                // Unlike the other reads, this name carries a space-separated argument, 4.
                return CreateHmiReadCommand("stdUserInteger 4");
            }
        }
    }

    /// <summary>
    /// Major version, protocol version, minor version and hardware platform are each read with a
    /// separate request.
    /// </summary>
    public class FirmwareMajorVersionCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        { 
            get
            {
                return CreateHmiReadCommand("firmwareMajorVersion");
            }
        }
    }

    public class FirmwareProtocolVersionCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        { 
            get
            {
                return CreateHmiReadCommand("firmwareProtocolVersion");
            }
        }
    }

    public class FirmwareMinorVersionCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        { 
            get
            {
                return CreateHmiReadCommand("firmwareMinorVersion");
            }
        }
    }

    public class FirmwareHardwarePlatformCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        { 
            get
            {
                return CreateHmiReadCommand("firmwareHardwarePlatform");
            }
        }
    }

    /// <summary>
    /// CobraNetStatusDataView.GetErrors sends this together with ErrorCountCommand and matches the
    /// replies on "errorCode" and "errorCount".
    /// </summary>
    public class ErrorCodeCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        { 
            get
            {
                return CreateHmiReadCommand("errorCode");
            }
        }
    }

    public class ErrorCountCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        { 
            get
            {
                return CreateHmiReadCommand("errorCount");
            }
        }
    }

    /// <summary>
    /// Preset n is recalled by the fixed string "40n". Only presets 1 to 4 have classes here;
    /// PresetCommand sends any other string.
    /// </summary>
    public class Preset1RecallCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        { 
            get
            {
                return EncodeCommand("401"); //For some reason DSP P1 = 401, DSP P2 = 402, etc..
            }
        }
    }

    public class Preset2RecallCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        { 
            get
            {
                return EncodeCommand("402");
            }
        }
    }

    public class Preset3RecallCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        { 
            get
            {
                return EncodeCommand("403");
            }
        }
    }

    public class Preset4RecallCommand : DeviceCommandBase
    {
        public override IEnumerable<byte> CommandData
        { 
            get
            {
                return EncodeCommand("404"); //For some reason DSP P1 = 401, DSP P2 = 402, etc..
            }
        }
    }

    public class PresetCommand : DeviceCommandBase
    {
        private readonly string mCommand;

        public PresetCommand(string command)
        {
            // The value stored is what Check returns, whereas the other command classes call Check
            // and keep their own formatted string.
            mCommand = command.Check();
        }

        public override IEnumerable<byte> CommandData
        { 
            get
            {
                return EncodeCommand(mCommand);
            }
        }
    }
}
