/*
 * Holds a channel's 1-based number and its 0-based index; channel 1 gives index 0.
 */
namespace AmpMonitor.Features.DspChannel
{
    public abstract class ChannelBase
    {
        protected ChannelBase(int channel)
        {
            ChannelNumber = channel;
            ChannelIndex = channel - 1;
        }

        public int ChannelNumber { get; private set; }
        public int ChannelIndex { get; private set; }
    }
}
