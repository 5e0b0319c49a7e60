/*
 * Two pass-through commands that prefix a caller-supplied string with "10" for a get or "11" for a
 * set. Each runs Check on the result and encodes it whenever CommandData is read.
 */
using System.Collections.Generic;

using AmpMonitor.Infrastructure;

namespace AmpMonitor.Device.Commands
{
    public class SimpleHmiGetCommand : DeviceCommandBase
    {
        private readonly string mCommand;

        public SimpleHmiGetCommand(string command)
        {
            // No separator is inserted, so "errorCode" becomes "10errorCode".
            mCommand = string.Format("10{0}", command);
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

    public class SimpleHmiSetCommand : DeviceCommandBase
    {
        private readonly string mCommand;

        public SimpleHmiSetCommand(string command)
        {
            // For example, "conductorPriority 3" becomes "11conductorPriority 3".
            mCommand = string.Format("11{0}", command);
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
