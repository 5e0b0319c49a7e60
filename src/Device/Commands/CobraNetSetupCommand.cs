/*
 * Wraps a CobraNet setup request as the string "6" followed by the data selector, encoded by the
 * base class on each read of CommandData.
 */
using System.Collections.Generic;


namespace AmpMonitor.Device.Commands
{
    public class CobraNetSetupCommand : DeviceCommandBase
    {
        private readonly string mCommand;

        public CobraNetSetupCommand(int dataSel)
        {
            // For example, dataSel 2 yields "62".
            mCommand = string.Format("6{0:0}", dataSel);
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
