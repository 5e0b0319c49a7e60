/*
 * Presenter for a DSP channel view that keeps meter readings fresh in the background. Initialize
 * builds the Model for the channel and starts an ActionPoller that calls ReadValues with an
 * interval of 500. It also stops that poller when the presenter is disposed.
 */
using System.Threading;
using System.Threading.Tasks;

using AmpMonitor.Device;
using AmpMonitor.Device.DspElements;
using AmpMonitor.Infrastructure;

namespace AmpMonitor.Features.DspChannel
{
    public class Presenter : AbstractPresenter<Model, View>
    {
        private const int ReadWaitTime = 100;

        private readonly AutoResetEvent mReadWait = new AutoResetEvent(false);

        private DspProcessor mDspProcessor;

        private ActionPoller mPoller;

        public void Initialize(int channel)
        {
            Model = new Model(channel);
            mDspProcessor = DspProcessor.GetInstance();

            mPoller = new ActionPoller(ReadValues, 500);
            mPoller.SetStateToExecute();

            Disposed += () => mPoller.SetStateToClose();
        }

        private void ReadValues()
        {
            // The reads run on a newly started task, so ReadValues returns without waiting for
            // them to finish.
            new Task(() =>
                {
                    // Subtracting one treats ChannelNumber as 1-based; for example, channel 1
                    // reads element 0 of the Ducker and Compressor arrays.
                    int channelIndex = Model.ChannelNumber - 1;
                    mDspProcessor.Ducker[channelIndex].ReadInputMeter();
                    mDspProcessor.Ducker[channelIndex].ReadKeyMeter();
                    mDspProcessor.Compressor[channelIndex].ReadRegion();
                }).Start();
        }

        private void Wait()
        {
            mReadWait.WaitOne(ReadWaitTime);
        }
    }
}
