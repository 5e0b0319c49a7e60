/*
 * Holds the routing matrix of 32 outputs, each with its selected input in OutputSelect. Update
 * changes one output and can send it as an HMI set command through the CommandBus. DumpDspData and
 * EncodeControls write into caller-supplied arrays at a running index and return the next free
 * index.
 */
namespace AmpMonitor.Device.DspElements
{
    using AmpMonitor.Development;
    using System.Linq;
    using AmpMonitor.Infrastructure;
    using AmpMonitor.Device.Commands;
    public class Router : Common
    {
        private const int DeviceID = 3;
        private const int Outputs = 32;

        public meter_var[] MeterInput;

        public dsp_var[] OutputSelect;

        public dsp_var Ramp;

        public Router()
        {
            this.OutputSelect = new dsp_var[Outputs];
            this.MeterInput = new meter_var[24];

            SetDefaults();
        }

        private void SetDefaults()
        {
            // Every output starts routed to input 1.
            foreach(var p in Enumerable.Range(0, Outputs))
            {
                this.OutputSelect[p].val = 1;
            }
        }

        public void Update(int output, int input, bool sendToDevice)
        {
            // Callers pass 1-based output numbers, so output 1 maps to OutputSelect[0] and only 1
            // to 32 are in range.
            output--;

            // An input of 255 keeps the stored selection, so the current value can be resent
            // unchanged.
            if(input != 255)
            {
                this.OutputSelect[output].val = input;
            }

            if (sendToDevice)
            {
                SendDspCommand(this.OutputSelect[output].offset, this.OutputSelect[output].mode, this.OutputSelect[output].val);
            }
        }

        private static void SendDspCommand(int offset, string mode , int value)
        {
            // Example: mode "RW", offset 10 and value 3 give "controlRWValue 10 3".
            var command = string.Format("{0} {1} {2}", GetMode(mode), offset, value);
            CommandBus.Execute(new SimpleHmiSetCommand(command));
        }

    	private static string GetMode(string mode)
    	{
    		// The comparison ignores case; any mode other than rw is sent as read-only.
    		if(mode.ToLowerInvariant() == "rw")
    		{
    			return "controlRWValue";
    		}

			return "controlROValue";
    	}

    	public int DumpDspData(ref long[] dspDump, int loc)
        {
            foreach (var y in Enumerable.Range(0, Outputs))
            {
                var addy = GetHmiAddress(this.OutputSelect[y].offset, this.OutputSelect[y].mode);
                // Adds one entry per output, so loc comes back 32 higher.
                dspDump[loc++] = ByteSwapCombine(addy, this.OutputSelect[y].val);
            }
            return loc;
        }

        public int EncodeControls(ref string[] dspControls, int idx)
        {
            // DeviceID 3 joined with "1" gives the prefix "31".
            var cmd = DeviceID + "1";

            for (var y = 0; y < Outputs; y++)
            {
                // Adds one tab-terminated MTX entry per output, holding the index and the
                // selection, each passed through hextoa with argument 2.
                cmd += "MTX" + hextoa(y.ToString(), 2) + hextoa(this.OutputSelect[y].val.ToString(), 2) + "\t";
            }
            // All outputs go into a single element, so idx advances by exactly one.
            dspControls[idx] = cmd + "\x8";
            idx++;
            return idx;
        }
    }
}
