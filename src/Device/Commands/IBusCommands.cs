/*
 * Builds two formatted command strings. IBusCommand joins, with spaces, a "2" header, the data
 * selector, a two-digit command, a three-digit data length and the data itself. AuxCommand appends
 * optional data directly after "900" and the command number. Both run Check and are encoded on
 * each read of CommandData.
 */
using System.Collections.Generic;

using AmpMonitor.Infrastructure;

namespace AmpMonitor.Device.Commands
{
    public class IBusCommand : DeviceCommandBase
    {
        private readonly string mCommand;

        public IBusCommand(int dataSelect, int command, string data)
        {
            // For example, dataSelect 1, command 5 and data "abc" give "2 1 05 003 abc". Data must
            // not be null, because its Length is read.
            mCommand = string.Format("2 {0:0} {1:00} {2:000} {3}",
                                             dataSelect, command, data.Length, data);

            mCommand.Check();
        }

        public override IEnumerable<byte> CommandData
        { 
            get
            {
                return EncodeCommand(mCommand);
            }
        }    
    }

    public class AuxCommand : DeviceCommandBase
    {
        private readonly string mCommand;

        public AuxCommand(int command)
            : this(command, null)
        {}

        public AuxCommand(int command, string data)
        {
            mCommand = string.Format("900{0:0}", command);
            // Null or empty data leaves only the header, so AuxCommand(3) gives "9003".
            if (!string.IsNullOrEmpty(data))
            {
                mCommand += data;
            }

            mCommand.Check();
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
