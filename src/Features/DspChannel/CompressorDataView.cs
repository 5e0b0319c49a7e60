/*
 * Binds one channel's compressor in the shared DspProcessor to view properties. The constructor
 * first creates each editable property with a setter callback. It then calls LoadValues, which
 * copies the compressor's current settings into those properties through UpdateValue. Each setter
 * callback writes the property's Value back into the same compressor and calls Update naming the
 * matching CompressorParameter. Status and the Above, Knee and Below indicators have no callback.
 * SetRegion drives the three indicators from a region code so that one of them is lit.
 */
using AmpMonitor.Device;
using AmpMonitor.Device.DspElements;
using AmpMonitor.Infrastructure;
using AmpMonitor.Model;

namespace AmpMonitor.Features.DspChannel
{
    public class CompressorDataView : ChannelBase
    {
        public CompressorDataView(int channel)
            : base(channel)
        {
            Bypass = new ViewProperty<bool>(SetBypass);
            Threshold = new ViewProperty<double>(SetThreshold);
            Ratio = new ViewProperty<double>(SetRatio);
            Attack = new ViewProperty<double>(SetAttack);
            Release = new ViewProperty<double>(SetRelease);
            Status = new ViewProperty<double>();
            Above = new ViewProperty<TriStateEnum>();
            Knee = new ViewProperty<TriStateEnum>();
            Below = new ViewProperty<TriStateEnum>();
            // LoadValues assigns to every property created above, so it has to run after them;
            // moving it earlier would dereference properties that are still null.
            LoadValues();
        }

        /// <summary>
        /// Copied once from the compressor's region offset in LoadValues; nothing in this class
        /// refreshes it later.
        /// </summary>
        public int RegionOffset { get; private set; }

        public virtual ViewProperty<bool> Bypass { get; private set; }

        public virtual ViewProperty<double> Threshold { get; private set; }

        public virtual ViewProperty<double> Ratio { get; private set; }

        public virtual ViewProperty<double> Attack { get; private set; }

        public virtual ViewProperty<double> Release { get; private set; }

        public virtual ViewProperty<double> Status { get; private set; }

        public virtual ViewProperty<TriStateEnum> Above { get; private set; }

        public virtual ViewProperty<TriStateEnum> Knee { get; private set; }

        public virtual ViewProperty<TriStateEnum> Below { get; private set; }

        private void LoadValues()
        {
            // ChannelIndex comes from ChannelBase. Each method here looks the compressor up again
            // from the DspProcessor singleton instead of keeping a reference.
            Compressor compressor = DspProcessor.GetInstance().Compressor[ChannelIndex];
            Bypass.UpdateValue = compressor.eBypass;
            Threshold.UpdateValue = compressor.eThreshold;
            Ratio.UpdateValue = compressor.eRatio;
            Attack.UpdateValue = compressor.eAttack;
            Release.UpdateValue = compressor.eRelease;
            RegionOffset = compressor.region.offset;
        }

        private void SetDefaults()
        {
            Bypass.UpdateValue = false;
            Threshold.UpdateValue = 0;
            Ratio.UpdateValue = 2;
            Attack.UpdateValue = 10;
            Release.UpdateValue = 100;
        }

        /// <summary>
        /// Each setter writes the field first and then calls Update with only that parameter.
        /// SetThreshold, SetRatio, SetAttack and SetRelease follow the same two steps for their own
        /// fields.
        /// </summary>
        private void SetBypass()
        {
            Compressor compressor = DspProcessor.GetInstance().Compressor[ChannelIndex];
            compressor.eBypass = Bypass.Value;
            compressor.Update(CompressorParameter.Bypass);
        }

        private void SetThreshold()
        {
            Compressor compressor = DspProcessor.GetInstance().Compressor[ChannelIndex];
            compressor.eThreshold = Threshold.Value;
            compressor.Update(CompressorParameter.Threshold);
        }

        private void SetRatio()
        {
            Compressor compressor = DspProcessor.GetInstance().Compressor[ChannelIndex];
            compressor.eRatio = Ratio.Value;
            compressor.Update(CompressorParameter.Ratio);
        }

        private void SetAttack()
        {
            Compressor compressor = DspProcessor.GetInstance().Compressor[ChannelIndex];
            compressor.eAttack = Attack.Value;
            compressor.Update(CompressorParameter.Attack);
        }

        private void SetRelease()
        {
            Compressor compressor = DspProcessor.GetInstance().Compressor[ChannelIndex];
            compressor.eRelease = Release.Value;
            compressor.Update(CompressorParameter.Release);
        }

        /// <summary>
        /// Maps a region code to the indicators: 0 lights Below, 1 lights Knee and 2 lights Above.
        /// Any other value leaves all three indicators as they were.
        /// </summary>
        public void SetRegion(int value)
        {
            switch (value)
            {
                case 0:
                    SetBelow();
                    break;
                case 1:
                    SetKnee();
                    break;
                case 2:
                    SetAbove();
                    break;
            }
        }

        /// <summary>
        /// Each of the three region helpers sets one indicator to Green and the other two to Off.
        /// After a valid SetRegion call, exactly one indicator is therefore lit.
        /// </summary>
        private void SetAbove()
        {
            Above.UpdateValue = TriStateEnum.Green;
            Knee.UpdateValue = TriStateEnum.Off;
            Below.UpdateValue = TriStateEnum.Off;
        }

        private void SetKnee()
        {
            Above.UpdateValue = TriStateEnum.Off;
            Knee.UpdateValue = TriStateEnum.Green;
            Below.UpdateValue = TriStateEnum.Off;
        }

        private void SetBelow()
        {
            Above.UpdateValue = TriStateEnum.Off;
            Knee.UpdateValue = TriStateEnum.Off;
            Below.UpdateValue = TriStateEnum.Green;
        }
    }
}
