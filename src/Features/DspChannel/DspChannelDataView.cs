/*
 * Two channel views bind user-editable filter settings to the ParametricEQ of one channel in the
 * shared DspProcessor. Each loads its current values from the processor in its constructor. Each
 * ViewProperty change callback writes values back into the EQ arrays and then calls the EQ's
 * Update for that parameter. ParametricDataView works on one numbered band (Band is 1-based, the
 * arrays are 0-based), while LowPassDataView uses fixed slot 9 of the gain and frequency arrays
 * and slot 1 of the bypass array.
 */
using System.Reactive.Linq;

using AmpMonitor.Device.Commands;
using AmpMonitor.Device.DspElements;
using AmpMonitor.Events;
using AmpMonitor.Infrastructure;

namespace AmpMonitor.Features.DspChannel
{
    public class ParametricDataView : ChannelBase
    {
        /// <summary>
        /// Band 1 reads index 0 of the EQ arrays. mDefaultFreq has nine entries, so only bands 1 to
        /// 9 have a default frequency.
        /// </summary>
        public ParametricDataView(int channel, int band)
            : base(channel)
        {
            Bandwidth = new ViewProperty<double>(SetBandwidth);
            Gain = new ViewProperty<double>(SetGain);
            Frequency = new ViewProperty<double>(SetFrequency);

            Band = band;
            LoadValues();
        }

        public virtual int Band 
        { get; private set; }

        public virtual ViewProperty<double> Bandwidth 
        { get; private set; }

        public virtual ViewProperty<double> Gain 
        { get; private set; }

        public virtual ViewProperty<double> Frequency 
        { get; private set; }

        /// <summary>
        /// Indexed by Band - 1: band 1 defaults to 20 and band 9 to 10000.
        /// </summary>
        private readonly double[] mDefaultFreq = new double[] { 20, 60, 120, 500, 1000, 2500, 4000, 6000, 10000 };

        private void LoadValues()
        {
            int eqBand = Band - 1;
            Bandwidth.UpdateValue = DspProcessor.GetInstance().Peq[ChannelIndex].eBW[eqBand];
            Gain.UpdateValue = DspProcessor.GetInstance().Peq[ChannelIndex].eGain[eqBand];
            Frequency.UpdateValue = DspProcessor.GetInstance().Peq[ChannelIndex].eFreq[eqBand];
        }

        private void SetDefaults()
        {
            Bandwidth.UpdateValue = 1.0;
            Gain.UpdateValue = 0.0;
            Frequency.UpdateValue = mDefaultFreq[Band - 1];
        }

        private void SetBandwidth()
        {
            int eqBand = Band - 1;
            SetValues(eqBand);
            DspProcessor.GetInstance().Peq[ChannelIndex].Update(ParametricParameter.Bandwidth, eqBand, true);
        }

        private void SetGain()
        {
            int eqBand = Band - 1;
            SetValues(eqBand);
            DspProcessor.GetInstance().Peq[ChannelIndex].Update(ParametricParameter.Gain, eqBand, true);
        }

        private void SetFrequency()
        {
            int eqBand = Band - 1;
            SetValues(eqBand);
            DspProcessor.GetInstance().Peq[ChannelIndex].Update(ParametricParameter.Frequency, eqBand, true);
        }

        /// <summary>
        /// Copies all three current values, not only the one that changed, so this band's array
        /// entries match the view before Update runs. The three setters therefore differ only in
        /// the parameter they pass to Update.
        /// </summary>
        private void SetValues(int eqBand)
        {
            ParametricEQ eqData = DspProcessor.GetInstance().Peq[ChannelIndex];
            eqData.eBW[eqBand] = Bandwidth.Value;
            eqData.eFreq[eqBand] = Frequency.Value;
            eqData.eGain[eqBand] = Gain.Value;
        }
    }

    public class LowPassDataView : ChannelBase
    {
        public LowPassDataView(int channel)
            : base(channel)
        {
            Bypass = new ViewProperty<bool>(SetBypass);
            Gain = new ViewProperty<double>(SetGain);
            Frequency = new ViewProperty<double>(SetFrequency);

            LoadValues();
        }

        public virtual ViewProperty<bool> Bypass 
        { get; private set; }

        public virtual ViewProperty<double> Gain 
        { get; private set; }
        
        public virtual ViewProperty<double> Frequency 
        { get; private set; }
        
        private void LoadValues()
        {
            ParametricEQ eqData = DspProcessor.GetInstance().Peq[ChannelIndex];
            // The low-pass settings share the channel's arrays with the bands: bypass sits at
            // eByp[1], and gain and frequency at index 9.
            Bypass.UpdateValue = eqData.eByp[1];
            Gain.UpdateValue = eqData.eGain[9];
            Frequency.UpdateValue = eqData.eFreq[9];
        }

        private void SetDefaults()
        {
            Bypass.UpdateValue = false;
            Gain.UpdateValue = 0.0;
            Frequency.UpdateValue = 16000.0;
        }

        /// <summary>
        /// Unlike the parametric setters, each low-pass setter writes only its own value before
        /// calling Update with FilterParameter.LP.
        /// </summary>
        private void SetBypass()
        {
            ParametricEQ eqData = DspProcessor.GetInstance().Peq[ChannelIndex];
            eqData.eByp[1] = Bypass.Value;
            eqData.Update(FilterParameter.LP, true);

        }

        private void SetGain()
        {
            ParametricEQ eqData = DspProcessor.GetInstance().Peq[ChannelIndex];
            eqData.eGain[9] = Gain.Value;
            eqData.Update(FilterParameter.LP, true);

        }

        private void SetFrequency()
        {
            ParametricEQ eqData = DspProcessor.GetInstance().Peq[ChannelIndex];
            eqData.eFreq[9] = Frequency.Value;
            eqData.Update(FilterParameter.LP, true);

        }
    }
}
