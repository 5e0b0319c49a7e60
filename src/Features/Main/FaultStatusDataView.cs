/*
 * Turns each FaultStatusMessage from the device message bus into five fault lamps, each either Red
 * or Off.
 */
using System;
using System.Reactive.Linq;
using AmpMonitor.Events;
using AmpMonitor.Infrastructure;
using AmpMonitor.Model;

namespace AmpMonitor.Features.Main
{
    public class FaultStatusDataView
    {
        public FaultStatusDataView()
        {
            OverVoltage = new ViewProperty<TriStateEnum>();
            OverCurrent = new ViewProperty<TriStateEnum>();
            LocalRemote = new ViewProperty<TriStateEnum>();
            Standby = new ViewProperty<TriStateEnum>();
            Rs485Comm = new ViewProperty<TriStateEnum>();
            // Handle runs for every fault status message published after this view is built.
            DeviceMessageBus.AsObservable<FaultStatusMessage>().Do(Handle).Subscribe();
        }

        public virtual ViewProperty<TriStateEnum> OverVoltage { get; private set; }
        public virtual ViewProperty<TriStateEnum> OverCurrent { get; private set; }
        public virtual ViewProperty<TriStateEnum> LocalRemote { get; private set; }
        public virtual ViewProperty<TriStateEnum> Standby { get; private set; }
        public virtual ViewProperty<TriStateEnum> Rs485Comm { get; private set; }

        private void Handle(FaultStatusMessage info)
        {
            OverVoltage.UpdateValue = GetTriState(info.OvrVol);
            OverCurrent.UpdateValue = GetTriState(info.OvrCur);
            LocalRemote.UpdateValue = GetTriState(info.LocalRemote);
            // Standby is inverted before the test: StandBy 1 turns the lamp Off, while 0 or any
            // other value shows Red.
            Standby.UpdateValue = GetTriState(info.StandBy == 1 ? 0 : 1);
            Rs485Comm.UpdateValue = GetTriState(info.Rs485Comm);
        }

        /// <summary>
        /// Any positive value means a fault and gives Red; zero and negatives give Off.
        /// </summary>
        private static TriStateEnum GetTriState(int value)
        {
            return (value > 0) ? TriStateEnum.Red : TriStateEnum.Off;
        }
    }
}
