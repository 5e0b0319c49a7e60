/*
 * Holds one ducker's six user settings and turns them into DSP register values through the
 * Cruncher singleton. Update encodes a single setting and, when asked, sends it at once as a text
 * set command on CommandBus. DumpDSPData re-encodes everything without sending and writes
 * address/value entries into the caller's array. EncodeControls writes the settings as one text
 * line. The meter reads only post a get command. Each dsp_var and meter_var needs its offset and
 * mode set before use, since this class never sets them.
 */
namespace AmpMonitor.Device.DspElements
{
    using System.Globalization;
    using Development;
    using Infrastructure;
    using Commands;

    /// <summary>
    /// One ducker element. The e-properties hold the user values (dB and ms); the dsp_var fields
    /// hold their encoded register values.
    /// </summary>
    public class Ducker : Common
    {
        #region Constructors

        /// <summary>
        /// The control index becomes the second part of the EncodeControls prefix; the defaults
        /// give every setting a value before any encode.
        /// </summary>
        public Ducker(int controlIndex)
        {
            elementNumber = controlIndex;

            SetDefaults();
        }

        private void SetDefaults()
        {
            eThreshold = 0;
            eDepth = 0;
            eAttack = 5;
            eRelease = 100;
            eHoldTime = 100;
            eBypass = false;
        }
        #endregion
        #region Properties

        public virtual double eThreshold { get; set; }
        public virtual double eDepth { get; set; }
        public virtual double eAttack { get; set; }
        public virtual double eRelease { get; set; }
        public virtual double eHoldTime { get; set; }
        /// <summary>
        /// The e-properties are plain storage: setting one changes nothing on the device until
        /// Update or DumpDSPData encodes it.
        /// </summary>
        public virtual bool eBypass { get; set; }

        #endregion
        #region DDS Methods

        /// <summary>
        /// Writes seven entries from loc and returns the next free index. dsp_active is 1 unless
        /// the ducker is bypassed.
        /// </summary>
        public int DumpDSPData(ref long[] dspDump, int loc)
        {
            // Runs first so the dump reflects the current e-properties even if Update was not
            // called after they changed; nothing is sent.
            CrunchAll();

            var addr = GetHmiAddress(threshold.offset, threshold.mode);
            // The array needs room for loc through loc + 6; otherwise an IndexOutOfRangeException
            // stops the dump part-way, with earlier entries already written.
            dspDump[loc++] = ByteSwapCombine(addr, threshold.val);

            addr = GetHmiAddress(dsp_depth.offset, dsp_depth.mode);
            dspDump[loc++] = ByteSwapCombine(addr, dsp_depth.val);

            addr = GetHmiAddress(dsp_attack.offset, dsp_attack.mode);
            dspDump[loc++] = ByteSwapCombine(addr, dsp_attack.val);

            addr = GetHmiAddress(dsp_release.offset, dsp_release.mode);
            dspDump[loc++] = ByteSwapCombine(addr, dsp_release.val);

            addr = GetHmiAddress(dsp_holdtime.offset, dsp_holdtime.mode);
            dspDump[loc++] = ByteSwapCombine(addr, dsp_holdtime.val);

            addr = GetHmiAddress(dsp_bypass.offset, dsp_bypass.mode);
            dspDump[loc++] = ByteSwapCombine(addr, dsp_bypass.val);

            addr = GetHmiAddress(dsp_active.offset, dsp_active.mode);
            // dsp_active is written last and comes straight from eBypass, not from the cruncher.
            dspDump[loc++] = ByteSwapCombine(addr, dsp_active.val);

            return loc;
        }

        #endregion

        #region Encode Controls

        /// <summary>
        /// Device ID 0 and the element number are joined as text: element 3 gives "03". With
        /// defaults the line is "03THR0\tDPT0\tREL100\tATT5\tHLT100\tBYP0\t\b". Numbers use the
        /// invariant culture, as Preset.Model parses them.
        /// </summary>
        public int EncodeControls(ref string[] dspControls, int idx)
        {
            // String concatenation, not addition: device 0 and element 12 give "012", not 12.
            var opcode = mDeviceID + "" + elementNumber;

            opcode += "THR" + eThreshold.ToString(CultureInfo.InvariantCulture) + "\t";
            opcode += "DPT" + eDepth.ToString(CultureInfo.InvariantCulture) + "\t";
            // Release is written before attack here, unlike the order used by DumpDSPData.
            opcode += "REL" + eRelease.ToString(CultureInfo.InvariantCulture) + "\t";
            opcode += "ATT" + eAttack.ToString(CultureInfo.InvariantCulture) + "\t";
            opcode += "HLT" + eHoldTime.ToString(CultureInfo.InvariantCulture) + "\t";
            opcode += "BYP" + ((eBypass) ? (1) : (0)) + "\t";

            // The backspace closes the line after the last tab.
            dspControls[idx++] = opcode + "\b";
            return idx;
        }

        #endregion
        /// <summary>
        /// Fixed at 0, so every ducker line starts with 0.
        /// </summary>
        private int mDeviceID = 0;


        private void CrunchAll()
        {
            Update(DuckerParameter.Threshold, false);
            Update(DuckerParameter.Depth, false);
            Update(DuckerParameter.Attack, false);
            Update(DuckerParameter.Release, false);
            Update(DuckerParameter.HoldTime, false);
            Update(DuckerParameter.Bypass, false);

            // Inverted bypass with no cruncher step: bypassed gives 0, otherwise 1.
            dsp_active.val = (eBypass) ? (0) : (1);
        }
        /// <summary>
        /// Shorthand that always sends the newly encoded value.
        /// </summary>
        public void Update(DuckerParameter parameter)
        {
            Update(parameter, true);
        }
        /// <summary>
        /// Only the changed parameter is re-encoded, from its e-property, so that property must
        /// be set before calling Update. A parameter not listed changes nothing and sends nothing.
        /// </summary>
        public void Update(DuckerParameter parameter, bool send)
        {
            var cruncher = Cruncher.GetInstance();

            switch (parameter)
            {
                default:
                    return;
                case DuckerParameter.Threshold:
                    threshold.val = cruncher.CruncherDucker(cruncher.DUCKER_THRESHOLD, eThreshold);
                    if (send)
                    {
                        SendDSPCommand(threshold.offset, threshold.mode, threshold.val);
                    }
                    break;
                case DuckerParameter.Depth:
                    dsp_depth.val = cruncher.CruncherDucker(cruncher.DUCKER_DEPTH, eDepth);
                    if (send)
                    {
                        SendDSPCommand(dsp_depth.offset, dsp_depth.mode, dsp_depth.val);
                    }
                    break;
                case DuckerParameter.Attack:
                    dsp_attack.val = cruncher.CruncherDucker(cruncher.DUCKER_ATTACK, eAttack);
                    if (send)
                    {
                        SendDSPCommand(dsp_attack.offset, dsp_attack.mode, dsp_attack.val);
                    }
                    break;
                case DuckerParameter.Release:
                    dsp_release.val = cruncher.CruncherDucker(cruncher.DUCKER_RELEASE, eRelease);
                    if (send)
                    {
                        SendDSPCommand(dsp_release.offset, dsp_release.mode, dsp_release.val);
                    }
                    break;
                case DuckerParameter.HoldTime:
                    dsp_holdtime.val = cruncher.CruncherDucker(cruncher.DUCKER_HOLDTIME, eHoldTime);
                    if (send)
                    {
                        SendDSPCommand(dsp_holdtime.offset, dsp_holdtime.mode, dsp_holdtime.val);
                    }
                    break;
                case DuckerParameter.Bypass:
                    // The bool is passed as 1 or 0, so bypass goes through the same cruncher call
                    // as the numeric settings.
                    dsp_bypass.val = cruncher.CruncherDucker(cruncher.DUCKER_BYPASS, (eBypass) ? 1 : 0);
                    if (send)
                    {
                        SendDSPCommand(dsp_bypass.offset, dsp_bypass.mode, dsp_bypass.val);
                    }
                    break;
            }
        }
        private void SendDSPCommand(int offset, string mode, int value)
        {
            // With an rw mode, offset 12 and value 345, this is "controlRWValue 12 345".
            var commandToSend = $"{GetMode(mode)} {offset} {value}";

            CommandBus.Execute(new SimpleHmiSetCommand(commandToSend));
        }

        public void ReadInputMeter()
        {
            // Posts a get command and returns; no reading comes back from this call.
            ReadDSPCommand(meter_input.offset, meter_input.mode);
        }

        public void ReadKeyMeter()
        {
            ReadDSPCommand(meter_key.offset, meter_key.mode);
        }

        private void ReadDSPCommand(int offset, string mode)
        {
            var sendString = $"{GetMode(mode)} {offset}";

            // Built like SendDSPCommand but without a value, for example "controlROValue 40" for
            // an ro meter at offset 40.
            CommandBus.Execute(new SimpleHmiGetCommand(sendString));
        }
        private string GetMode(string mode)
        {
            // Any casing of "rw" selects the read-write form. Every other mode, including an empty
            // one, selects the read-only form, and a null mode throws NullReferenceException.
            return (mode.ToLowerInvariant() == "rw") ? "controlRWValue" : "controlROValue";
        }

        #region DSP Element

        /// <summary>
        /// Public fields: callers read and write val directly. Offset and mode must be set from
        /// outside before Update or DumpDSPData use them.
        /// </summary>
        public dsp_var dsp_active;
        public dsp_var dsp_attack;
        public dsp_var dsp_bypass;
        public dsp_var dsp_depth;
        public dsp_var dsp_holdtime;
        public dsp_var dsp_release;
        public meter_var meter_input;
        public meter_var meter_key;
        public dsp_var threshold;

        // Control Bytes.
        private readonly int elementNumber;

        #endregion
    }
}
