/*
 * Drives one receiver's indicator from device replies. Each instance subscribes to every
 * HmiMessage on the bus for its lifetime and acts only on the replies for its own index.
 */
using System;
using System.Reactive.Linq;
using AmpMonitor.Events;
using AmpMonitor.Infrastructure;
using AmpMonitor.Model;

namespace AmpMonitor.Features.CobraNetPage
{
    /// <summary>
    /// One receiver: lit while the device reports a non-zero status for it ("rxStatus N").
    /// </summary>
    public class ReceiverDataView
    {
        public ReceiverDataView(int index)
        {
            Index = index;
            Active = new ViewProperty<TriStateEnum>();

            DeviceMessageBus.AsObservable<HmiMessage>().Do(Handle).Subscribe();
        }

        public int Index { get; private set; }

        public virtual ViewProperty<TriStateEnum> Active { get; private set; }

        private void Handle(HmiMessage info)
        {
            // Text comparison: index 3 matches "3" but not "03".
            if (info.CommandEcho != "rxStatus" || info.FirstArgument != Index.ToString()) return;

            // Only a data value of 0 turns the indicator off.
            Active.UpdateValue = info.Data.ToInt() != 0 ? TriStateEnum.Green : TriStateEnum.Off;
        }
    }
}
