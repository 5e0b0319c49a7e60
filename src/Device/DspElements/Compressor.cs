/*
 * Models one compressor element: five settings (threshold, ratio, release, attack, bypass) are
 * held as doubles and a flag, converted through the Cruncher singleton into integer device values,
 * and pushed out in three ways. DumpDSPData recomputes every value and appends address/value pairs
 * to a dump block, Update recomputes one value and optionally sends it as a text set command over
 * the CommandBus, and EncodeControls writes the settings as a tab-separated text line.
 * ReadOutputMeters and ReadRegion only issue get commands.
 */
namespace AmpMonitor.Device.DspElements
{
    using System.Globalization;
    using Development;
    using Infrastructure;
    using Commands;

    public class Compressor : Common
    {
        #region Constructors

        /// <summary>
        /// The element number ends up in the prefix of the line built by EncodeControls;
        /// SetDefaults runs so a fresh element already encodes and dumps sensible values.
        /// </summary>
        public Compressor(int controlIndex)
        {
            elementNumber = controlIndex;

            SetDefaults();
        }

        /// <summary>
        /// These defaults produce the example line shown on EncodeControls.
        /// </summary>
        private void SetDefaults()
        {
            eThreshold = 0;
            eRatio = 2;
            eRelease = 100;
            eAttack = 10;
            eBypass = false;
        }
        #endregion
        #region Properties

        /// <summary>
        /// Setting a property sends nothing by itself; Update must then be called with the matching
        /// CompressorParameter to recompute and send the device value.
        /// </summary>
        public virtual double eThreshold { get; set; }
        public virtual double eRatio { get; set; }
        public virtual double eRelease { get; set; }
        public virtual double eAttack { get; set; }
        public virtual bool eBypass { get; set; }

        #endregion
        #region DDS Methods

        // Description: copy all current data into dump block
        public int DumpDSPData(ref long[] dspDump, int loc)
        {
            // Recomputing first makes the dump reflect the current properties even if Update was
            // never called, or was called with send set to false.
            CrunchAll();

            // Each entry packs the HMI address into the upper 32 bits and the value into the lower
            // 32; the mask in ByteSwapCombine keeps a negative value from spilling into the
            // address. Example: RW mode, offset 0x10, value -1 gives 0x00076010FFFFFFFF.
            var addr = GetHmiAddress(dsp_attack.offset, dsp_attack.mode);
            dspDump[loc++] = ByteSwapCombine(addr, dsp_attack.val);

            addr = GetHmiAddress(dsp_bypass.offset, dsp_bypass.mode);
            dspDump[loc++] = ByteSwapCombine(addr, dsp_bypass.val);

            addr = GetHmiAddress(threshold.offset, threshold.mode);
            dspDump[loc++] = ByteSwapCombine(addr, threshold.val);

            addr = GetHmiAddress(dsp_release.offset, dsp_release.mode);
            dspDump[loc++] = ByteSwapCombine(addr, dsp_release.val);

            addr = GetHmiAddress(dsp_ratio.offset, dsp_ratio.mode);
            dspDump[loc++] = ByteSwapCombine(addr, dsp_ratio.val);

            // Five slots are written from loc in the order attack, bypass, threshold, release,
            // ratio, so the array needs at least loc + 5 entries and the caller gets loc + 5 back.
            return loc;
        }

        #endregion

        #region Encode Controls

        /// <summary>
        /// The device ID and element number are joined as text: 1 and 3 give "13". With defaults
        /// the line is "13THR0\tRTO2\tREL100\tATT10\tBYP0\t\b". Numbers use the invariant culture.
        /// </summary>
        public int EncodeControls(ref string[] dspControls, int idx)
        {
            // mDeviceID is never reassigned in this class, so the prefix is "1" followed by the
            // element number.
            var opcode = mDeviceID + "" + elementNumber;

            opcode += "THR" + eThreshold.ToString(CultureInfo.InvariantCulture) + "\t";
            opcode += "RTO" + eRatio.ToString(CultureInfo.InvariantCulture) + "\t";
            opcode += "REL" + eRelease.ToString(CultureInfo.InvariantCulture) + "\t";
            opcode += "ATT" + eAttack.ToString(CultureInfo.InvariantCulture) + "\t";
            // Bypass is written as 1 or 0 rather than True or False.
            opcode += "BYP" + ((eBypass) ? (1) : (0)) + "\t";

            // The backspace character is appended after the last tab to close the line; the method
            // fills one slot and returns idx + 1.
            dspControls[idx++] = opcode + "\b";
            return idx;
        }

        #endregion
        private int mDeviceID = 1;


        private void CrunchAll()
        {
            // Bypass needs no conversion; the four numeric settings each go through
            // CruncherCompressor with their own selector.
            var theCruncher = Cruncher.GetInstance();

            threshold.val = theCruncher.CruncherCompressor(theCruncher.C_THRESHOLD, eThreshold);
            dsp_release.val = theCruncher.CruncherCompressor(theCruncher.C_RELEASE, eRelease);
            dsp_ratio.val = theCruncher.CruncherCompressor(theCruncher.C_RATIO, eRatio);
            dsp_attack.val = theCruncher.CruncherCompressor(theCruncher.C_ATTACK, eAttack);

            dsp_bypass.val = (eBypass) ? (1) : (0);
        }
        public void Update(CompressorParameter parameter)
        {
            Update(parameter, true);
        }
        /// <summary>
        /// Only the one value named by parameter is recomputed; any other enum value returns
        /// without changing or sending anything. With send false the new value is only cached in
        /// the field.
        /// </summary>
        public void Update(CompressorParameter parameter, bool send)
        {
            var cruncher = Cruncher.GetInstance();

            switch (parameter)
            {
                default:
                    return;
                case CompressorParameter.Release:
                    dsp_release.val = cruncher.CruncherCompressor(cruncher.C_RELEASE, eRelease);
                    if (send)
                    {
                        SendDSPCommand(dsp_release.offset, dsp_release.mode, dsp_release.val);
                    }
                    break;
                case CompressorParameter.Attack:
                    dsp_attack.val = cruncher.CruncherCompressor(cruncher.C_ATTACK, eAttack);
                    if (send)
                    {
                        SendDSPCommand(dsp_attack.offset, dsp_attack.mode, dsp_attack.val);
                    }
                    break;
                case CompressorParameter.Threshold:
                    threshold.val = cruncher.CruncherCompressor(cruncher.C_THRESHOLD, eThreshold);
                    if (send)
                    {
                        SendDSPCommand(threshold.offset, threshold.mode, threshold.val);
                    }
                    break;
                case CompressorParameter.Ratio:
                    dsp_ratio.val = cruncher.CruncherCompressor(cruncher.C_RATIO, eRatio);
                    if (send)
                    {
                        SendDSPCommand(dsp_ratio.offset, dsp_ratio.mode, dsp_ratio.val);
                    }
                    break;
                case CompressorParameter.Bypass:
                    dsp_bypass.val = (eBypass) ? 1 : 0;
                    if (send)
                    {
                        SendDSPCommand(dsp_bypass.offset, dsp_bypass.mode, dsp_bypass.val);
                    }
                    break;
            }
        }
        private void SendDSPCommand(int offset, string mode, int value)
        {
            // The command text holds the mode word, the raw offset in decimal and the value, e.g.
            // RW, offset 12, value 5 gives "controlRWValue 12 5"; the HMI base address is not
            // added here.
            var commandToSend = $"{GetMode(mode)} {offset} {value}";

            CommandBus.Execute(new SimpleHmiSetCommand(commandToSend));
        }

        public void ReadOutputMeters()
        {
            ReadDSPCommand(output_meter.offset, output_meter.mode);
        }

        public void ReadRegion()
        {
            ReadDSPCommand(region.offset, region.mode);
        }

        /// <summary>
        /// A get command carries only mode and offset; this method receives no reply value.
        /// </summary>
        private void ReadDSPCommand(int offset, string mode)
        {
            var sendString = $"{GetMode(mode)} {offset}";

            CommandBus.Execute(new SimpleHmiGetCommand(sendString));
        }
        /// <summary>
        /// The match is case-insensitive: "rw" or "RW" select controlRWValue and any other text
        /// selects controlROValue.
        /// </summary>
        private string GetMode(string mode)
        {
            return (mode.ToLowerInvariant() == "rw") ? "controlRWValue" : "controlROValue";
        }

        #region DSP Element

        /// <summary>
        /// Each entry supplies the offset and mode used to address it, and for written settings the
        /// val that is sent or dumped.
        /// </summary>
        public dsp_var dsp_active;
        public dsp_var dsp_attack;
        public dsp_var dsp_bypass;
        public dsp_var dsp_hold_time;
        public dsp_var dsp_ratio;
        public dsp_var dsp_release;
        public dsp_var input_disable_1;
        public dsp_var max_rms;
        public meter_var output_meter;
        public dsp_var region;
        public dsp_var soft_knee;
        public dsp_var tc;
        public dsp_var threshold;

        // Control Bytes.
        private readonly int elementNumber;

        #endregion
    }
}
