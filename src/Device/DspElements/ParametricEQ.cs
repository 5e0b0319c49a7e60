/*
 * Holds one channel's parametric EQ: eight peaking bands plus one high-pass and one low-pass
 * filter. The public arrays hold the user-facing bandwidth, gain, frequency and bypass values, and
 * the Update overloads turn them into coefficient values through the Cruncher singleton,
 * optionally sending each one through CommandBus. DumpDSPData writes the coefficients into an
 * address/value buffer, and EncodeControls writes the user values as one tab-separated text
 * record. The arrays share one index order: slots 0–7 are the bands, slot 8 is the high-pass and
 * slot 9 is the low-pass.
 */
#region Using Directives

using System;
using System.Globalization;
using System.Linq;
using AmpMonitor.Device.Commands;
using AmpMonitor.Development;
using AmpMonitor.Infrastructure;

#endregion

namespace AmpMonitor.Device.DspElements
{
  public class ParametricEQ : Common
  {
    /// <summary>
    /// Follows the device ID at the start of each record that EncodeControls builds.
    /// </summary>
    private readonly int elementNumber;
    public par_eq[] eq;
    public filter highPass;
    public filter lowPass;
    /// <summary>
    /// Seeds eFreq in the shared slot order: slots 0–7 go to the bands, slot 8 (40) to the
    /// high-pass and slot 9 (16000) to the low-pass. The count must equal NUM_PEQS + NUM_HPFS +
    /// NUM_LPFS, or SetDefaults reads out of range.
    /// </summary>
    private readonly double[] mDefaultFrequencies = { 60.0, 120.0, 500.0, 1000.0, 2500.0, 4000.0, 6000.0, 10000.0, 40.0, 16000.0 };
    private int NUM_HPFS = 1;
    private int NUM_LPFS = 1;
    private int NUM_PEQS = 8;

    /// <summary>
    /// Nothing in this class assigns this field, so it stays false and CrunchAll recomputes
    /// coefficients without sending them.
    /// </summary>
    private bool mNoSend;
    /// <summary>
    /// Written as the first character of every encoded record.
    /// </summary>
    private int mDeviceID = 4;

    public ParametricEQ(int controlIndex)
    {
      elementNumber = controlIndex;
      // The arrays must exist before SetDefaults fills them. eBW covers only the 8 bands, eGain
      // and eFreq cover all 10 slots, and eByp covers only the filters (index 0 is the high-pass,
      // index 1 the low-pass).
      eq = new par_eq[NUM_PEQS];
      eBW = new double[NUM_PEQS];
      eGain = new double[NUM_PEQS + NUM_HPFS + NUM_LPFS];
      eFreq = new double[NUM_PEQS + NUM_HPFS + NUM_LPFS];
      eByp = new bool[NUM_HPFS + NUM_LPFS];
      SetDefaults();
    }

    public virtual double[] eBW { get; private set; }

    public virtual double[] eGain { get; private set; }

    public virtual double[] eFreq { get; private set; }

    public virtual bool[] eByp { get; private set; }

    /// <summary>
    /// Sets bandwidth 1, gain 0, the default frequencies and no bypass, then derives every
    /// coefficient through CrunchAll. CrunchAll overwrites the b and g seeds set here.
    /// </summary>
    private void SetDefaults()
    {
      foreach (var idx in Enumerable.Range(0, NUM_PEQS))
      {
        eq[idx] = new par_eq();
        eq[idx].b.val = 1;
        eq[idx].g.val = 0;
        eBW[idx] = 1.0;
      }

      foreach (var i in Enumerable.Range(0, NUM_PEQS + NUM_HPFS + NUM_LPFS))
      {
        eGain[i] = 0.0;
        eFreq[i] = mDefaultFrequencies[i];
      }

      foreach (var i in Enumerable.Range(0, NUM_HPFS + NUM_LPFS))
        eByp[i] = false;
      CrunchAll();
    }

    /// <summary>
    /// Recomputes every coefficient, then writes one combined address/value word per coefficient,
    /// starting at loc. That makes 2 filters × 7 + 8 bands × 3 = 38 entries, so the array needs
    /// that much room past loc or an IndexOutOfRangeException is thrown. The return value is the
    /// next free index; for example, loc 10 returns 48.
    /// </summary>
    public int DumpDSPData(ref long[] dspDump, int loc)
    {
      var f = new filter[2];
      f[0] = highPass;
      f[1] = lowPass;

      // crunch the values before sending
      CrunchAll();

      int offset;
      // The high-pass is written first, then the low-pass, each in the order a_1, a_2, b_1, b_2,
      // c_1, c_2, k.
      for (var i = 0; i < NUM_HPFS + NUM_LPFS; i++)
      {
        offset = GetHmiAddress(f[i].a_1.offset, f[i].a_1.mode);
        dspDump[loc++] = ByteSwapCombine(offset, f[i].a_1.val);
        offset = GetHmiAddress(f[i].a_2.offset, f[i].a_2.mode);
        dspDump[loc++] = ByteSwapCombine(offset, f[i].a_2.val);
        offset = GetHmiAddress(f[i].b_1.offset, f[i].b_1.mode);
        dspDump[loc++] = ByteSwapCombine(offset, f[i].b_1.val);
        offset = GetHmiAddress(f[i].b_2.offset, f[i].b_2.mode);
        dspDump[loc++] = ByteSwapCombine(offset, f[i].b_2.val);
        offset = GetHmiAddress(f[i].c_1.offset, f[i].c_1.mode);
        dspDump[loc++] = ByteSwapCombine(offset, f[i].c_1.val);
        offset = GetHmiAddress(f[i].c_2.offset, f[i].c_2.mode);
        dspDump[loc++] = ByteSwapCombine(offset, f[i].c_2.val);
        offset = GetHmiAddress(f[i].k.offset, f[i].k.mode);
        dspDump[loc++] = ByteSwapCombine(offset, f[i].k.val);
      }

      for (var i = 0; i < NUM_PEQS; i++)
      {
        offset = GetHmiAddress(eq[i].a.offset, eq[i].a.mode);
        dspDump[loc++] = ByteSwapCombine(offset, eq[i].a.val);
        offset = GetHmiAddress(eq[i].b.offset, eq[i].b.mode);
        dspDump[loc++] = ByteSwapCombine(offset, eq[i].b.val);
        offset = GetHmiAddress(eq[i].g.offset, eq[i].g.mode);
        dspDump[loc++] = ByteSwapCombine(offset, eq[i].g.val);
      }

      return loc;
    }

    /// <summary>
    /// The int device ID joins the element number as text, so element 3 starts the record with
    /// "43". A band with bandwidth 1, gain 0 and frequency 60 then adds "BWT01.00\t", "GAI00\t" and
    /// "FRQ060\t".
    /// </summary>
    public int EncodeControls(ref string[] dspControls, int idx)
    {
      var s = mDeviceID + elementNumber.ToString();

      int i;
      for (i = 0; i < NUM_PEQS; i++)
      {
        // Only bandwidth is forced to two decimals; all numbers use the invariant culture.
        s += "BWT" + i + eBW[i].ToString("0.00", CultureInfo.InvariantCulture) + "\t";
        s += "GAI" + i + eGain[i].ToString(CultureInfo.InvariantCulture) + "\t";
        s += "FRQ" + i + eFreq[i].ToString(CultureInfo.InvariantCulture) + "\t";
      }

      // Filter entries continue the band numbering as 8 and 9, with bypass written as 1 or 0; for
      // example, an unbypassed high-pass gives "BYP80\t".
      for (i = 0; i < NUM_HPFS + NUM_LPFS; i++)
      {
        s += "BYP" + (NUM_PEQS + i) + (eByp[i] ? 1 : 0) + "\t";
        s += "GAI" + (NUM_PEQS + i) + eGain[NUM_PEQS + i].ToString(CultureInfo.InvariantCulture) + "\t";
        s += "FRQ" + (NUM_PEQS + i) + eFreq[NUM_PEQS + i].ToString(CultureInfo.InvariantCulture) + "\t";
      }

      // The record ends with the character of code 8 and fills one slot; the method returns the
      // next slot.
      dspControls[idx] = s + (char) 8;
      idx++;
      return idx;
    }

    #region Crunchers

    /// <summary>
    /// Any of the three parameters recomputes all three coefficients of band num (0–7) from its
    /// current bandwidth, frequency and gain. Other enum values do nothing. When sending, the
    /// values go out in the order a, b, g.
    /// </summary>
    public void Update(ParametricParameter parameter, int num, bool sendToDevice)
    {
      var c = Cruncher.GetInstance();
      switch (parameter)
      {
        case ParametricParameter.Bandwidth:
        case ParametricParameter.Frequency:
        case ParametricParameter.Gain:
          eq[num].a.val = c.CruncherParaEq(CruncherParameters.A, eBW[num], eFreq[num], eGain[num]);
          eq[num].b.val = c.CruncherParaEq(CruncherParameters.B, eBW[num], eFreq[num], eGain[num]);
          eq[num].g.val = c.CruncherParaEq(CruncherParameters.Gain, eBW[num], eFreq[num], eGain[num]);

          if (sendToDevice)
          {
            SendDSPCommand(eq[num].a.offset, eq[num].a.mode, eq[num].a.val);
            SendDSPCommand(eq[num].b.offset, eq[num].b.mode, eq[num].b.val);
            SendDSPCommand(eq[num].g.offset, eq[num].g.mode, eq[num].g.val);
          }

          break;

        default:
          break;
      }
    }


    private void LogParametric(par_eq eq)
    {
    }

    /// <summary>
    /// The high-pass reads slot 8 and bypass flag 0 and passes true; the low-pass reads slot 9 and
    /// bypass flag 1 and passes false. Every coefficient uses the 24 dB Butterworth order. Sending
    /// starts with k, then the a, b, c pairs, while computing starts with a_1. Other enum values do
    /// nothing.
    /// </summary>
    public void Update(FilterParameter parameter, bool send)
    {
      var c = Cruncher.GetInstance();

      switch (parameter)
      {
        case FilterParameter.HP:
          highPass.a_1.val = c.CruncherHpLpFilter(c.A_1, c.BUTTERWORTH_ORDER_24db,
            eFreq[8], eGain[8], true, eByp[0]);
          highPass.b_1.val = c.CruncherHpLpFilter(c.B_1, c.BUTTERWORTH_ORDER_24db,
            eFreq[8], eGain[8], true, eByp[0]);
          highPass.c_1.val = c.CruncherHpLpFilter(c.C_1, c.BUTTERWORTH_ORDER_24db,
            eFreq[8], eGain[8], true, eByp[0]);
          highPass.a_2.val = c.CruncherHpLpFilter(c.A_2, c.BUTTERWORTH_ORDER_24db,
            eFreq[8], eGain[8], true, eByp[0]);
          highPass.b_2.val = c.CruncherHpLpFilter(c.B_2, c.BUTTERWORTH_ORDER_24db,
            eFreq[8], eGain[8], true, eByp[0]);
          highPass.c_2.val = c.CruncherHpLpFilter(c.C_2, c.BUTTERWORTH_ORDER_24db,
            eFreq[8], eGain[8], true, eByp[0]);
          highPass.k.val = c.CruncherHpLpFilter(c.K, c.BUTTERWORTH_ORDER_24db,
            eFreq[8], eGain[8], true, eByp[0]);

          if (send)
          {
            SendDSPCommand(highPass.k.offset, highPass.k.mode, highPass.k.val);
            SendDSPCommand(highPass.a_1.offset, highPass.a_1.mode, highPass.a_1.val);
            SendDSPCommand(highPass.b_1.offset, highPass.b_1.mode, highPass.b_1.val);
            SendDSPCommand(highPass.c_1.offset, highPass.c_1.mode, highPass.c_1.val);
            SendDSPCommand(highPass.a_2.offset, highPass.a_2.mode, highPass.a_2.val);
            SendDSPCommand(highPass.b_2.offset, highPass.b_2.mode, highPass.b_2.val);
            SendDSPCommand(highPass.c_2.offset, highPass.c_2.mode, highPass.c_2.val);
          }

          break;

        case FilterParameter.LP:
          lowPass.a_1.val = c.CruncherHpLpFilter(c.A_1, c.BUTTERWORTH_ORDER_24db,
            eFreq[9], eGain[9], false, eByp[1]);
          lowPass.b_1.val = c.CruncherHpLpFilter(c.B_1, c.BUTTERWORTH_ORDER_24db,
            eFreq[9], eGain[9], false, eByp[1]);
          lowPass.c_1.val = c.CruncherHpLpFilter(c.C_1, c.BUTTERWORTH_ORDER_24db,
            eFreq[9], eGain[9], false, eByp[1]);
          lowPass.a_2.val = c.CruncherHpLpFilter(c.A_2, c.BUTTERWORTH_ORDER_24db,
            eFreq[9], eGain[9], false, eByp[1]);
          lowPass.b_2.val = c.CruncherHpLpFilter(c.B_2, c.BUTTERWORTH_ORDER_24db,
            eFreq[9], eGain[9], false, eByp[1]);
          lowPass.c_2.val = c.CruncherHpLpFilter(c.C_2, c.BUTTERWORTH_ORDER_24db,
            eFreq[9], eGain[9], false, eByp[1]);
          lowPass.k.val = c.CruncherHpLpFilter(c.K, c.BUTTERWORTH_ORDER_24db,
            eFreq[9], eGain[9], false, eByp[1]);

          if (send)
          {
            SendDSPCommand(lowPass.k.offset, lowPass.k.mode, lowPass.k.val);
            SendDSPCommand(lowPass.a_1.offset, lowPass.a_1.mode, lowPass.a_1.val);
            SendDSPCommand(lowPass.b_1.offset, lowPass.b_1.mode, lowPass.b_1.val);
            SendDSPCommand(lowPass.c_1.offset, lowPass.c_1.mode, lowPass.c_1.val);
            SendDSPCommand(lowPass.a_2.offset, lowPass.a_2.mode, lowPass.a_2.val);
            SendDSPCommand(lowPass.b_2.offset, lowPass.b_2.mode, lowPass.b_2.val);
            SendDSPCommand(lowPass.c_2.offset, lowPass.c_2.mode, lowPass.c_2.val);
          }

          break;
      }
    }

    private void LogFilter(filter filterToDisplay)
    {
    }

    private void CrunchAll()
    {
      // The bound 8 matches NUM_PEQS. Passing Bandwidth recomputes every coefficient of each band.
      for (var x = 0; x < 8; x++)
        Update(ParametricParameter.Bandwidth, x, mNoSend);
      Update(FilterParameter.HP, mNoSend);
      Update(FilterParameter.LP, mNoSend);
    }

    #endregion

    #region DSP Writers

    private void SendDSPCommand(int offset, string mode, int value)
    {
      // For example, mode "rw", offset 12 and value 345 produce "controlRWValue 12 345".
      var data = string.Format("{0} {1} {2}", GetMode(mode), offset, value);
      CommandBus.Execute(new SimpleHmiSetCommand(data));
    }

    private string GetMode(string mode)
    {
      // The mode is compared case-insensitively, and any value other than "rw" selects the
      // read-only form. A null mode throws NullReferenceException.
      if (mode.ToLowerInvariant() == "rw")
        return "controlRWValue";
      return "controlROValue";
    }

    #endregion
  }
}
