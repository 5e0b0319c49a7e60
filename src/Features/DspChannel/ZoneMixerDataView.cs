/*
 * Exposes one zone mixer's two input channels and master bus as bindable properties tied to the
 * shared DspProcessor. At construction, LoadValues copies the mixer entry at ChannelIndex into the
 * properties. After that, each property's callback writes its value back into that entry and calls
 * Update for the affected mixer parameter. Gains are converted to and from stored positions by two
 * linear mappings, one for the inputs and one, offset by 12, for the master.
 */
using AmpMonitor.Device.DspElements;
using AmpMonitor.Infrastructure;

namespace AmpMonitor.Features.DspChannel
{
    public class ZoneMixerDataView : ChannelBase
    {
        public ZoneMixerDataView(int channel)
            : base(channel)
        {
            // Each property is given the setter that pushes its value to the mixer; all of them
            // must exist before LoadValues fills them.
            Channel1_Mute = new ViewProperty<bool>(SetChannel1Mute);
            Channel1_Solo = new ViewProperty<bool>(SetChannel1Solo);
            Channel1_Gain = new ViewProperty<double>(SetChannel1Gain);

            Channel2_Mute = new ViewProperty<bool>(SetChannel2Mute);
            Channel2_Solo = new ViewProperty<bool>(SetChannel2Solo);
            Channel2_Gain = new ViewProperty<double>(SetChannel2Gain);

            MasterMute = new ViewProperty<bool>(SetMasterMute);
            MasterGain = new ViewProperty<double>(SetMasterGain);
            LoadValues();
        }

        public virtual ViewProperty<bool> Channel1_Mute { get; private set; }
        public virtual ViewProperty<bool> Channel1_Solo { get; private set; }
        public virtual ViewProperty<double> Channel1_Gain { get; private set; }

        public virtual ViewProperty<bool> Channel2_Mute { get; private set; }
        public virtual ViewProperty<bool> Channel2_Solo { get; private set; }
        public virtual ViewProperty<double> Channel2_Gain { get; private set; }

        public virtual ViewProperty<bool> MasterMute { get; private set; }
        public virtual ViewProperty<double> MasterGain { get; private set; }

        private void LoadValues()
        {
            // Reads the entry for ChannelIndex, so channel 1 uses Mixer[0].
            var mixer = DspProcessor.GetInstance().Mixer[ChannelIndex];

            // Mute and solo flags are copied as they are, while gains are converted from the
            // stored positions.
            Channel1_Mute.UpdateValue = mixer.muteA;
            Channel1_Solo.UpdateValue = mixer.soloA;
            Channel1_Gain.UpdateValue = PositionToGain(mixer.posA);

            Channel2_Mute.UpdateValue = mixer.muteB;
            Channel2_Solo.UpdateValue = mixer.soloB;
            Channel2_Gain.UpdateValue = PositionToGain(mixer.posB);

            MasterMute.UpdateValue = mixer.muteMix;
            MasterGain.UpdateValue = MixPositionToGain(mixer.posMix);
        }

        /// <summary>
        /// Every setter fetches the mixer entry afresh from the singleton, changes one field and
        /// passes true to Update for that field's parameter.
        /// </summary>
        private void SetChannel1Mute()
        {
            var mixer = DspProcessor.GetInstance().Mixer[ChannelIndex];
            mixer.muteA = Channel1_Mute.Value;
            mixer.Update(MixerParameter.Input1, true);
        }
        /// <summary>
        /// Solo refreshes both Input1 and Input2, unlike mute and gain, which refresh only their
        /// own input.
        /// </summary>
        private void SetChannel1Solo()
        {
            var mixer = DspProcessor.GetInstance().Mixer[ChannelIndex];
            mixer.soloA = Channel1_Solo.Value;
            mixer.Update(MixerParameter.Input1, true);
            mixer.Update(MixerParameter.Input2, true);
        }
        private void SetChannel1Gain()
        {
            var mixer = DspProcessor.GetInstance().Mixer[ChannelIndex];
            mixer.posA = GainToPosition(Channel1_Gain.Value);
            mixer.Update(MixerParameter.Input1, true);
        }

        private void SetChannel2Mute()
        {
            var mixer = DspProcessor.GetInstance().Mixer[ChannelIndex];
            mixer.muteB = Channel2_Mute.Value;
            mixer.Update(MixerParameter.Input2, true);
        }
        private void SetChannel2Solo()
        {
            var mixer = DspProcessor.GetInstance().Mixer[ChannelIndex];
            mixer.soloB = Channel2_Solo.Value;
            mixer.Update(MixerParameter.Input1, true);
            mixer.Update(MixerParameter.Input2, true);
        }
        private void SetChannel2Gain()
        {
            var mixer = DspProcessor.GetInstance().Mixer[ChannelIndex];
            mixer.posB = GainToPosition(Channel2_Gain.Value);
            mixer.Update(MixerParameter.Input2, true);
        }

        private void SetMasterMute()
        {
            var mixer = DspProcessor.GetInstance().Mixer[ChannelIndex];
            mixer.muteMix = MasterMute.Value;
            mixer.Update(MixerParameter.Mix, true);
        }
        private void SetMasterGain()
        {
            var mixer = DspProcessor.GetInstance().Mixer[ChannelIndex];
            mixer.posMix = MixGainToPosition(MasterGain.Value);
            mixer.Update(MixerParameter.Mix, true);
        }

        /// <summary>
        /// Input mapping is gain = -position - 100: position 0 gives -100, and position -10 gives
        /// -90.
        /// </summary>
        private static double PositionToGain(double position)
        {
            return position*(-1.0) - 100.0;
        }

        /// <summary>
        /// Inverse of PositionToGain: gain -90 gives (-90 + 100) / -1 = -10.
        /// </summary>
        private static double GainToPosition(double gain)
        {
            return (gain + 100.0)/(-1.0);
        }

        /// <summary>
        /// Master mapping is gain = -position - 88, the same slope with 12 added: position 0 gives
        /// -88, and position -20 gives -68.
        /// </summary>
        private static double MixPositionToGain(double position)
        {
            return (position*(-1.0) + 12.0) - 100.0;
        }

        /// <summary>
        /// Inverse of MixPositionToGain: gain -68 gives ((-68 + 100) - 12) / -1 = -20.
        /// </summary>
        private static double MixGainToPosition(double gain)
        {
            return ((gain + 100.0) - 12.0)/(-1.0);
        }
    }
}
