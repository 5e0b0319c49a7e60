using System;
using System.Reactive.Linq;
using AmpMonitor.Events;
using AmpMonitor.Infrastructure;
using AmpMonitor.Model;

namespace AmpMonitor.Features.CobraNetPage
{
    /// <summary>
    /// One transmitter: lit while the device reports receivers for it ("txReceivers N"), with the
    /// sample rate and latency it sends at.
    /// </summary>
    public class TransmitterDataView
    {
        public TransmitterDataView(int index)
        {
            Index = index;
            Active = new ViewProperty<TriStateEnum>();

            DeviceMessageBus.AsObservable<HmiMessage>().Do(Handle).Subscribe();
        }

        public int Index { get; private set; }

        public virtual ViewProperty<TriStateEnum> Active { get; private set; }

        public int SampleRate { get; set; }

        public int Latency { get; set; }

        public void SetSubFormat(int sampleRate, int latency)
        {
            SampleRate = sampleRate;
            Latency = latency;
        }

        private void Handle(HmiMessage info)
        {
            if (info.CommandEcho != "txReceivers" || info.FirstArgument != Index.ToString()) return;

            Active.UpdateValue = info.Data.ToInt() > 0 ? TriStateEnum.Green : TriStateEnum.Off;
        }
    }
}
