/*
 * Turns module status messages into eleven indicator lights for one amplifier module. The
 * constructor subscribes Handle to every ModuleStatusMessage on the device message bus. Handle
 * drops messages for any module other than CurrentModule and maps each status field to Off or
 * Green. Fault, short-circuit, high-pass, clip and mute flags come in pairs numbered 1 and 2, plus
 * one bridge-mode flag.
 */
using System;
using System.Reactive.Linq;

using AmpMonitor.Events;
using AmpMonitor.Infrastructure;
using AmpMonitor.Model;

namespace AmpMonitor.Features.Main
{
    public class ModuleStatusDataView : AbstractDataViewBase
    {
        public ModuleStatusDataView(Module module)
            : base(module)
        {
            DcFault1 = new ViewProperty<TriStateEnum>();
            DcFault2 = new ViewProperty<TriStateEnum>();
            ShortCircuit1 = new ViewProperty<TriStateEnum>();
            ShortCircuit2 = new ViewProperty<TriStateEnum>();
            HighPass1 = new ViewProperty<TriStateEnum>();
            HighPass2 = new ViewProperty<TriStateEnum>();
            Clip1 = new ViewProperty<TriStateEnum>();
            Clip2 = new ViewProperty<TriStateEnum>();
            Mute1 = new ViewProperty<TriStateEnum>();
            Mute2 = new ViewProperty<TriStateEnum>();
            BridgeMode = new ViewProperty<TriStateEnum>();

            DeviceMessageBus.AsObservable<ModuleStatusMessage>().Do(Handle).Subscribe();
        }

        public virtual ViewProperty<TriStateEnum> DcFault1 
        { get; private set; }

        public virtual ViewProperty<TriStateEnum> DcFault2 
        { get; private set; }

        public virtual ViewProperty<TriStateEnum> ShortCircuit1 
        { get; private set; }

        public virtual ViewProperty<TriStateEnum> ShortCircuit2 
        { get; private set; }

        public virtual ViewProperty<TriStateEnum> HighPass1 
        { get; private set; }

        public virtual ViewProperty<TriStateEnum> HighPass2 
        { get; private set; }

        public virtual ViewProperty<TriStateEnum> Clip1 
        { get; private set; }

        public virtual ViewProperty<TriStateEnum> Clip2 
        { get; private set; }

        public virtual ViewProperty<TriStateEnum> Mute1 
        { get; private set; }
        
        public virtual ViewProperty<TriStateEnum> Mute2 
        { get; private set; }
        
        public virtual ViewProperty<TriStateEnum> BridgeMode 
        { get; private set; }
        
        private void Handle(ModuleStatusMessage info)
        {
            // Every view instance receives every message, so this check keeps one module's view
            // from showing another module's status.
            if (info.MessageModule != CurrentModule)
            {
                return;
            }

            DcFault1.UpdateValue = GetTriState(info.DC1);
            DcFault2.UpdateValue = GetTriState(info.DC2);
            ShortCircuit1.UpdateValue = GetTriState(info.SC1);
            ShortCircuit2.UpdateValue = GetTriState(info.SC2);
            HighPass1.UpdateValue = GetTriState(info.HPF1);
            HighPass2.UpdateValue = GetTriState(info.HPF2);
            Clip1.UpdateValue = GetTriState(info.Clip1);
            Clip2.UpdateValue = GetTriState(info.Clip2);
            Mute1.UpdateValue = GetTriState(info.Mute1);
            Mute2.UpdateValue = GetTriState(info.Mute2);
            BridgeMode.UpdateValue = GetTriState(info.Bridged);
        }

        /// <summary>
        /// Zero or below counts as off and any positive value as on, so only Off or Green is
        /// produced here; for example, 2 gives Green and -1 gives Off.
        /// </summary>
        private static TriStateEnum GetTriState(int input)
        {
            return input <= 0 ? TriStateEnum.Off : TriStateEnum.Green;
        }
    }
}
