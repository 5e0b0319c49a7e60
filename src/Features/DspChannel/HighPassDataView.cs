/*
 * Exposes a channel's high-pass filter, which is held inside the shared parametric EQ, as three
 * view properties. LoadValues reads bypass from slot 0 of eByp, and gain and frequency from slot 8
 * of eGain and eFreq. Each setter writes its matching slot back and calls Update with
 * FilterParameter.HP and true.
 */
using AmpMonitor.Device;
using AmpMonitor.Device.DspElements;
using AmpMonitor.Infrastructure;

namespace AmpMonitor.Features.DspChannel
{
    public class HighPassDataView : ChannelBase
    {
        public HighPassDataView(int channel)
            : base(channel)
        {
            Bypass = new ViewProperty<bool>(SetBypass);
            Gain = new ViewProperty<double>(SetGain);
            Frequency = new ViewProperty<double>(SetFrequency);
            LoadValues();
        }

        public virtual ViewProperty<bool> Bypass { get; private set; }

        public virtual ViewProperty<double> Gain { get; private set; }

        public virtual ViewProperty<double> Frequency { get; private set; }

        private void LoadValues()
        {
            ParametricEQ peq = DspProcessor.GetInstance().Peq[ChannelIndex];
            // Bypass uses index 0, while gain and frequency use index 8. The setters below write
            // these same indices, so any change must keep the setters and LoadValues paired.
            Bypass.UpdateValue = peq.eByp[0];
            Gain.UpdateValue = peq.eGain[8];
            Frequency.UpdateValue = peq.eFreq[8];
        }

        private void SetDefaults()
        {
            Bypass.UpdateValue = false;
            Gain.UpdateValue = 0;
            Frequency.UpdateValue = 40;
        }

        private void SetBypass()
        {
            ParametricEQ peq = DspProcessor.GetInstance().Peq[ChannelIndex];
            peq.eByp[0] = Bypass.Value;
            peq.Update(FilterParameter.HP, true);
        }

        private void SetGain()
        {
            ParametricEQ peq = DspProcessor.GetInstance().Peq[ChannelIndex];
            peq.eGain[8] = Gain.Value;
            peq.Update(FilterParameter.HP, true);
        }

        private void SetFrequency()
        {
            ParametricEQ peq = DspProcessor.GetInstance().Peq[ChannelIndex];
            peq.eFreq[8] = Frequency.Value;
            peq.Update(FilterParameter.HP, true);
        }
    }
}
