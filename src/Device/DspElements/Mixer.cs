namespace AmpMonitor.Device.DspElements
{
    using System;
    using System.Globalization;
    using Development;
    using Infrastructure;
    using Commands;

    /// <summary>
    /// One two-input ducking/zone mixer. The mute, solo and position properties hold the user
    /// values; the dsp_var fields hold their encoded register values. Positions are fader
    /// positions, not dB: an input's gain is -pos - 100 and the mix gain is -pos - 88, so the
    /// defaults give 0 dB.
    /// </summary>
    public class Mixer : Common
    {
        #region Constructors

        public Mixer(int controlIndex)
        {
            elementNumber = controlIndex;

            SetDefaults();
        }

        private void SetDefaults()
        {
            muteA = false;
            muteB = false;
            muteMix = false;
            soloA = false;
            soloB = false;
            posA = -100;
            posB = -100;
            posMix = -88;
        }
        #endregion
        #region Properties

        public virtual bool muteA { get; set; }
        public virtual bool muteB { get; set; }
        public virtual bool muteMix { get; set; }
        public virtual bool soloA { get; set; }
        public virtual bool soloB { get; set; }
        public virtual double posA { get; set; }
        public virtual double posB { get; set; }
        public virtual double posMix { get; set; }

        #endregion
        #region DDS Methods

        /// <summary>
        /// Writes four entries from loc and returns the next free index.
        /// </summary>
        public int DumpDSPData(ref long[] dspDump, int loc)
        {
            CrunchAll();

            var addr = GetHmiAddress(hold_count.offset, hold_count.mode);
            dspDump[loc++] = ByteSwapCombine(addr, hold_count.val);

            addr = GetHmiAddress(input_1_output_1_send.offset, input_1_output_1_send.mode);
            dspDump[loc++] = ByteSwapCombine(addr, input_1_output_1_send.val);

            addr = GetHmiAddress(input_2_output_1_send.offset, input_2_output_1_send.mode);
            dspDump[loc++] = ByteSwapCombine(addr, input_2_output_1_send.val);

            addr = GetHmiAddress(ramp.offset, ramp.mode);
            dspDump[loc++] = ByteSwapCombine(addr, ramp.val);

            return loc;
        }

        #endregion

        #region Encode Controls

        /// <summary>
        /// Device ID 2 and the element number are joined as text, then each tag carries its input
        /// number (1, 2, or 3 for the mix). Sliders are written as positions. With defaults
        /// element 3 gives "23MUT10\tSLO10\tSLR1-100\tMUT20\tSLO20\tSLR2-100\tMUT30\tSLR3-88\t\b".
        /// Numbers use the invariant culture, as Preset.Model parses them.
        /// </summary>
        public int EncodeControls(ref string[] dspControls, int idx)
        {
            var opcode = mDeviceID + "" + elementNumber;

            opcode += "MUT1" + ((muteA) ? (1) : (0)) + "\t";
            opcode += "SLO1" + ((soloA) ? (1) : (0)) + "\t";
            opcode += "SLR1" + posA.ToString(CultureInfo.InvariantCulture) + "\t";
            opcode += "MUT2" + ((muteB) ? (1) : (0)) + "\t";
            opcode += "SLO2" + ((soloB) ? (1) : (0)) + "\t";
            opcode += "SLR2" + posB.ToString(CultureInfo.InvariantCulture) + "\t";
            opcode += "MUT3" + ((muteMix) ? (1) : (0)) + "\t";
            opcode += "SLR3" + posMix.ToString(CultureInfo.InvariantCulture) + "\t";

            dspControls[idx++] = opcode + "\b";
            return idx;
        }

        #endregion
        private int mDeviceID = 2;


        /// <summary>
        /// Re-encodes both sends, the clip hold count and the ramp without sending anything.
        /// </summary>
        private void CrunchAll()
        {
            Update(MixerParameter.Mix, false);

            // Hold count in blocks and ramp as a one-pole coefficient, as Cruncher converts times.
            var blockRate = (double)SAMPLE_RATE / BLOCK_SIZE;
            hold_count.val = CruncherEx.ToCobraNet(CLIP_HOLD_TIME * blockRate, 0);
            ramp.val = CruncherEx.ToCobraNet(1 - Math.Exp(-1 / (RAMP_TC * blockRate)), 31);
        }
        /// <summary>
        /// Input1 and Input2 re-encode their own send, Mix re-encodes both. The properties must
        /// be set before calling Update. A parameter not listed changes nothing and sends nothing.
        /// </summary>
        public void Update(MixerParameter parameter, bool send)
        {
            switch (parameter)
            {
                default:
                    return;
                case MixerParameter.Input1:
                    UpdateInput1(send);
                    break;
                case MixerParameter.Input2:
                    UpdateInput2(send);
                    break;
                case MixerParameter.Mix:
                    UpdateInput1(send);
                    UpdateInput2(send);
                    break;
            }
        }

        private void UpdateInput1(bool send)
        {
            input_1_output_1_send.val = CrunchSend(posA, muteA, soloA, soloB);
            if (send)
            {
                SendDSPCommand(input_1_output_1_send.offset, input_1_output_1_send.mode, input_1_output_1_send.val);
            }
        }

        private void UpdateInput2(bool send)
        {
            input_2_output_1_send.val = CrunchSend(posB, muteB, soloB, soloA);
            if (send)
            {
                SendDSPCommand(input_2_output_1_send.offset, input_2_output_1_send.mode, input_2_output_1_send.val);
            }
        }

        /// <summary>
        /// The send is the input gain plus the mix gain, or 0 when the input or the mix is muted,
        /// or when only the other input is soloed.
        /// </summary>
        private int CrunchSend(double position, bool mute, bool solo, bool otherSolo)
        {
            if (mute || muteMix || (otherSolo && !solo))
            {
                return 0;
            }

            var gain = (-position - 100.0) + (-posMix + 12.0 - 100.0);

            return Cruncher.GetInstance().CruncherGain(gain);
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

        public dsp_var hold_count;
        public dsp_var input_1_output_1_send;
        public dsp_var input_2_output_1_send;
        public dsp_var ramp;

        // Control Bytes.
        private readonly int elementNumber;

        #endregion
    }
}
