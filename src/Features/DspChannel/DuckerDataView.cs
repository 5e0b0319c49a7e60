/*
 * Binds one channel's ducker in the shared DspProcessor to view properties and turns raw meter
 * readings into indicator states. The constructor gives each editable property a callback, which
 * writes its Value into the ducker and calls Update for that DuckerParameter. It then calls
 * LoadValues, which copies in the ducker's current settings and the offsets of its input and key
 * meters. InputMeter and KeyMeter have no callback. Instead, SetInputMeter and SetKeyMeter set
 * them from raw gain values by way of GetGainState.
 */
using AmpMonitor.Device;
using AmpMonitor.Device.DspElements;
using AmpMonitor.Infrastructure;
using AmpMonitor.Model;

namespace AmpMonitor.Features.DspChannel
{
    public class DuckerDataView : ChannelBase
    {
        /// <summary>
        /// Added to every uncrunched gain before banding. The effective thresholds on the
        /// uncrunched value therefore sit 13.5 lower; for example, the Off band ends at -45.5
        /// instead of -32.
        /// </summary>
        private readonly double mMeterOffset = 13.5;

        public DuckerDataView(int channel)
            : base(channel)
        {
            Bypass = new ViewProperty<bool>(SetBypass);
            Threshold = new ViewProperty<double>(SetThreshold);
            Depth = new ViewProperty<double>(SetDepth);
            Attack = new ViewProperty<double>(SetAttack);
            Release = new ViewProperty<double>(SetRelease);
            HoldTime = new ViewProperty<double>(SetHoldTime);
            InputMeter = new ViewProperty<TriStateEnum>();
            KeyMeter = new ViewProperty<TriStateEnum>();
            LoadValues();
        }

        /// <summary>
        /// InputMeterOffset and KeyMeterOffset are copied once in LoadValues from the ducker's
        /// input and key meters.
        /// </summary>
        public int InputMeterOffset { get; private set; }

        public int KeyMeterOffset { get; private set; }

        public virtual ViewProperty<bool> Bypass { get; private set; }

        public virtual ViewProperty<double> Threshold { get; private set; }

        public virtual ViewProperty<double> Depth { get; private set; }

        public virtual ViewProperty<double> Attack { get; private set; }

        public virtual ViewProperty<double> Release { get; private set; }

        public virtual ViewProperty<double> HoldTime { get; private set; }

        public virtual ViewProperty<TriStateEnum> InputMeter { get; private set; }

        public virtual ViewProperty<TriStateEnum> KeyMeter { get; private set; }

        private void LoadValues()
        {
            Ducker ducker = DspProcessor.GetInstance().Ducker[ChannelIndex];
            Bypass.UpdateValue = ducker.eBypass;
            Threshold.UpdateValue = ducker.eThreshold;
            Depth.UpdateValue = ducker.eDepth;
            Attack.UpdateValue = ducker.eAttack;
            Release.UpdateValue = ducker.eRelease;
            HoldTime.UpdateValue = ducker.eHoldTime;
            InputMeterOffset = ducker.meter_input.offset;
            KeyMeterOffset = ducker.meter_key.offset;
        }

        private void SetBypass()
        {
            Ducker ducker = DspProcessor.GetInstance().Ducker[ChannelIndex];
            ducker.eBypass = Bypass.Value;
            ducker.Update(DuckerParameter.Bypass);
        }

        private void SetThreshold()
        {
            Ducker ducker = DspProcessor.GetInstance().Ducker[ChannelIndex];
            ducker.eThreshold = Threshold.Value;
            ducker.Update(DuckerParameter.Threshold);
        }

        private void SetDepth()
        {
            Ducker ducker = DspProcessor.GetInstance().Ducker[ChannelIndex];
            ducker.eDepth = Depth.Value;
            ducker.Update(DuckerParameter.Depth);
        }

        private void SetAttack()
        {
            Ducker ducker = DspProcessor.GetInstance().Ducker[ChannelIndex];
            ducker.eAttack = Attack.Value;
            ducker.Update(DuckerParameter.Attack);
        }

        private void SetRelease()
        {
            Ducker ducker = DspProcessor.GetInstance().Ducker[ChannelIndex];
            ducker.eRelease = Release.Value;
            ducker.Update(DuckerParameter.Release);
        }

        private void SetHoldTime()
        {
            Ducker ducker = DspProcessor.GetInstance().Ducker[ChannelIndex];
            ducker.eHoldTime = HoldTime.Value;
            ducker.Update(DuckerParameter.HoldTime);
        }

        /// <summary>
        /// The gain argument is a raw integer; GetGainState converts it through the Cruncher
        /// singleton before choosing a state.
        /// </summary>
        public void SetInputMeter(int gain)
        {
            InputMeter.UpdateValue = GetGainState(gain);
        }

        public void SetKeyMeter(int gain)
        {
            KeyMeter.UpdateValue = GetGainState(gain);
        }

        /// <summary>
        /// Bands the adjusted gain: -32 or below is Off, up to -7 is Green, up to -1 is Yellow, and
        /// anything above -1 is Red. Example: an uncrunched -20 becomes -6.5, which is above -7 but
        /// not above -1, so the result is Yellow.
        /// </summary>
        private TriStateEnum GetGainState(int valueToConvert)
        {
            double gain = Cruncher.GetInstance().UncrunchGain(valueToConvert) + mMeterOffset;
            // The tests run from the lowest band upward, so the first bound that matches wins.
            // Boundaries are inclusive; for example, an adjusted gain of exactly -7 is Green.
            if (gain <= -32.0)
            {
                return TriStateEnum.Off;
            }

            if (gain <= -7.0)
            {
                return TriStateEnum.Green;
            }

            if (gain <= -1.0)
            {
                return TriStateEnum.Yellow;
            }

            return TriStateEnum.Red;
        }
    }
}
