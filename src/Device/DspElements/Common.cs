namespace AmpMonitor.Device.DspElements
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using AmpMonitor.Development;
    using AmpMonitor.Infrastructure;
    using Commands;

    /// <summary>
    /// Base for DSP elements: address mapping, value packing and text helpers.
    /// </summary>
    public abstract class Common
    {
        #region Members

        // DSP Engine Thoughts
        public const int SAMPLE_RATE = 48000;                   // 48k sample rate
        public const int BLOCK_SIZE = 16;                       // 16 samples is the size of the processing block (smallest time chunk)
        public const double RAMP_TC = 0.075;                    // Most parameter changes have a ramp to smooth out the change. In S, this is a one-time-constant setting.
        public const int CLIP_HOLD_TIME = 1;                    // For the compressors, our limiters and peakers, this is in seconds.

        public const int SEND = 1;
        public const int NO_SEND = 0;
        #endregion

        /// <summary>
        /// Only an exact "RW" uses the read-write base; any other mode, including "rw", maps to
        /// read-only. Offset 0x10 with "RW" gives 0x76010.
        /// </summary>
        public int GetHmiAddress(int offset, string mode)
        {

            //Description: This function calculates the HMI address
            //GIVEN:
            //      offset      int    value to be added to base address 
            //      mode        string "RW" vs. "RO"

            if (mode == "RW")
                return (offset + 0x76000);
            else
                return (offset + 0x7a000);
        }

        /// <summary>
        /// An empty string throws. Parsing uses the current culture.
        /// </summary>
        public double GetVal(string s)
        {
            double val;
            char c;

            c = s[0];
            if (c == '-')
            {
                s = s.Remove(0, 1);
                val = Convert.ToDouble(s);

                return val * -1;
            }
            else
                return Convert.ToDouble(s);
        }

        /// <summary>
        /// The address goes in the upper 32 bits and the data in the lower 32. The mask stops
        /// negative data from sign-extending over the address: addr 0x76010, data -1 gives
        /// 0x00076010FFFFFFFF.
        /// </summary>
        public long ByteSwapCombine(int addr, int data)
        {
            long l_out, l_data;

            l_out = addr;
            l_data = ((long)data) & 0xffffffff;

            l_out <<= 32;
            l_out |= l_data;

            return l_out;
        }

        // function: hextoa
        // purpose: left-pads a string with zeros up to the given length
        public string hextoa(string value, int len)
        {

            int slen;
            short i = 0;

            slen = value.Length;
            string result = value;

            for (; i < (len - slen); i++)
            {
                result = "0" + result;
            }

            return result;
        }

        // function: ltoa
        // purpose: returns a 32-bit converstion of a long int
        // notes: converts an int of any length to an 8-digit hex
        public string ltoa(int value)
        {
            return (String.Format("{0:x8}", value));
        }

        // function: ReadControlFile
        // purpose: 
        // reads a disk file containing all the dsp settings
        // returns lines as an array of strings
        public string[] ReadControlFile(int presetNumber)
        {

            string fileName;

            fileName = String.Format("preset{0}.cfg", presetNumber);

            return File.ReadAllLines(fileName);
        }
    }
}
