namespace AmpMonitor.Device.DspElements
{
    using System.Globalization;
    using Development;
    using Infrastructure;
    using Commands;

    /// <summary>
    /// The test-tone sine generator. Freq (Hz) and Gain (dB) hold the user values; gen holds
    /// their encoded register values.
    /// </summary>
    public class Sine : Common
    {
        #region Constructors

        public Sine()
        {
            SetDefaults();
        }

        private void SetDefaults()
        {
            Freq = 1000;
            Gain = 0;
        }
        #endregion
        #region Properties

        public virtual double Freq { get; set; }
        public virtual double Gain { get; set; }

        #endregion
        #region DDS Methods

        /// <summary>
        /// Writes two entries from loc, omega then gain, and returns the next free index.
        /// </summary>
        public int DumpDSPData(ref long[] dspDump, int loc)
        {
            CrunchAll();

            var addr = GetHmiAddress(gen.omega.offset, gen.omega.mode);
            dspDump[loc++] = ByteSwapCombine(addr, gen.omega.val);

            addr = GetHmiAddress(gen.gain.offset, gen.gain.mode);
            dspDump[loc++] = ByteSwapCombine(addr, gen.gain.val);

            return loc;
        }

        #endregion

        #region Encode Controls

        /// <summary>
        /// Device ID 5 and element 0, so the line starts "50". With defaults the line is
        /// "50GAI0\tFRQ1000\t\b". Numbers use the invariant culture, as Preset.Model parses them.
        /// </summary>
        public int EncodeControls(ref string[] dspControls, int idx)
        {
            var opcode = mDeviceID + "" + elementNumber;

            opcode += "GAI" + Gain.ToString(CultureInfo.InvariantCulture) + "\t";
            opcode += "FRQ" + Freq.ToString(CultureInfo.InvariantCulture) + "\t";

            dspControls[idx++] = opcode + "\b";
            return idx;
        }

        #endregion
        private int mDeviceID = 5;


        /// <summary>
        /// Re-encodes both parameters without sending anything.
        /// </summary>
        private void CrunchAll()
        {
            var cruncher = Cruncher.GetInstance();

            gen.omega.val = cruncher.CruncherSineWaveGenerator(cruncher.SINEWAVE_FREQ, Freq);
            gen.gain.val = cruncher.CruncherSineWaveGenerator(cruncher.SINEWAVE_GAIN, Gain);
        }
        /// <summary>
        /// Re-encodes Freq, which must be set first, and sends it.
        /// </summary>
        public void CrunchFrequency()
        {
            var cruncher = Cruncher.GetInstance();

            gen.omega.val = cruncher.CruncherSineWaveGenerator(cruncher.SINEWAVE_FREQ, Freq);
            SendDSPCommand(gen.omega.offset, gen.omega.mode, gen.omega.val);
        }
        /// <summary>
        /// Re-encodes Gain, which must be set first, and sends it.
        /// </summary>
        public void CrunchGain()
        {
            var cruncher = Cruncher.GetInstance();

            gen.gain.val = cruncher.CruncherSineWaveGenerator(cruncher.SINEWAVE_GAIN, Gain);
            SendDSPCommand(gen.gain.offset, gen.gain.mode, gen.gain.val);
        }
        /// <summary>
        /// Offset and value go out in decimal, for example "controlRWValue 16 42".
        /// </summary>
        private void SendDSPCommand(int offset, string mode, int value)
        {
            var commandToSend = $"{GetMode(mode)} {offset} {value}";

            CommandBus.Execute(new SimpleHmiSetCommand(commandToSend));
        }
        /// <summary>
        /// Case-insensitive here, unlike GetHmiAddress. Anything other than "rw" is read-only.
        /// </summary>
        private string GetMode(string mode)
        {
            return (mode.ToLowerInvariant() == "rw") ? "controlRWValue" : "controlROValue";
        }

        #region DSP Element

        public sine_gen gen;

        // Control Bytes.
        private readonly int elementNumber = 0;

        #endregion
    }
}
