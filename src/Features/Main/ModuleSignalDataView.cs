/*
 * Holds the bindable signal and level values for one amplifier module and keeps them in step with
 * device messages. Initialize creates every property, applies default readings and subscribes to
 * attenuation, connection and signal messages, each routed to a Handle overload. Signal and
 * attenuation messages for other modules are ignored by comparing against CurrentModule, which the
 * base constructor sets before Initialize runs. Level changes go through SetLevel, which records
 * them in the shared DeviceState and, unless asked to update only, sends the level string to the
 * device.
 */
using System;
using System.Reactive.Linq;
using AmpMonitor.Device;
using AmpMonitor.Device.Commands;
using AmpMonitor.Events;
using AmpMonitor.Infrastructure;
using AmpMonitor.Model;

namespace AmpMonitor.Features.Main
{
    public class ModuleSignalDataView : AbstractDataViewBase
    {
        public ModuleSignalDataView(Module module)
            : base(module)
        {
            Initialize();
        }

        public virtual ViewProperty<double> Input1PreSignal { get; private set; }

        public virtual ViewProperty<double> Input1PostSignal { get; private set; }

        public virtual ViewProperty<double> Level1 { get; private set; }

        public virtual ViewProperty<double> Output1Current { get; private set; }

        public virtual ViewProperty<double> Output1Voltage { get; private set; }

        public virtual ViewProperty<double> Input2PreSignal { get; private set; }

        public virtual ViewProperty<double> Input2PostSignal { get; private set; }

        public virtual ViewProperty<double> Level2 { get; private set; }

        public virtual ViewProperty<double> Output2Current { get; private set; }

        public virtual ViewProperty<double> Output2Voltage { get; private set; }

        public virtual TemperatureDataView TemperatureData { get; private set; }

        public virtual PowerSupplyDataView PowerSupplyData { get; private set; }

        #region Constructor

        private void Initialize()
        {
            Input1PreSignal = new ViewProperty<double>();
            Input1PostSignal = new ViewProperty<double>();
            // Unlike the signal and output properties, the two level properties are built with
            // SetChannel1Level and SetChannel2Level as callbacks.
            Level1 = new ViewProperty<double>(SetChannel1Level);
            Output1Current = new ViewProperty<double>();
            Output1Voltage = new ViewProperty<double>();

            Input2PreSignal = new ViewProperty<double>();
            Input2PostSignal = new ViewProperty<double>();
            Level2 = new ViewProperty<double>(SetChannel2Level);
            Output2Current = new ViewProperty<double>();
            Output2Voltage = new ViewProperty<double>();

            TemperatureData = new TemperatureDataView();
            PowerSupplyData = new PowerSupplyDataView();

            SetDefaults();

            // Defaults are applied before these subscriptions, so the properties already hold
            // values when the first message arrives.
            DeviceMessageBus.AsObservable<AttenuationMessage>().Do(Handle).Subscribe();
            DeviceMessageBus.AsObservable<ConnectionMessage>().Do(Handle).Subscribe();
            DeviceMessageBus.AsObservable<ModuleSignalMessage>().Do(Handle).Subscribe();
        }

        #endregion

        /// <summary>
        /// Output current and voltage are not reset here, so after a disconnect they keep their
        /// last readings.
        /// </summary>
        private void SetDefaults()
        {
            Level1.UpdateValue = -51.75;
            Level2.UpdateValue = -51.75;

            Input1PreSignal.UpdateValue = -24.0;
            Input1PostSignal.UpdateValue = -40.0;

            Input2PreSignal.UpdateValue = -24.0;
            Input2PostSignal.UpdateValue = -40.0;
        }

        private void Handle(ConnectionMessage info)
        {
            // Any event other than Connected restores the default levels and signal readings.
            if (info.ConnectionEvent != ConnectionEventType.Connected)
                SetDefaults();
        }

        private void Handle(AttenuationMessage info)
        {
            if (CurrentModule != info.CurrentModule) return;

            // Channels other than 1 and 2 are ignored.
            switch (info.Channel)
            {
                case 1:
                    Level1.UpdateValue = info.Decible;
                    // Passing true records the reported level in DeviceState without sending a
                    // command, so a level reported by the device is not written back to it.
                    SetChannel1Level(true);
                    break;
                case 2:
                    Level2.UpdateValue = info.Decible;
                    SetChannel2Level(true);
                    break;
            }
        }

        private void Handle(ModuleSignalMessage info)
        {
            // Both channels are set from one message; the level properties are not touched here.
            if (CurrentModule != info.CurrentModule) return;
            SetChannel1Values(info);
            SetChannel2Values(info);
        }

        private void SetChannel1Values(ModuleSignalMessage info)
        {
            Input1PreSignal.UpdateValue = info.Input1_PreSignal;
            Input1PostSignal.UpdateValue = info.Input1_PostSignal;
            Output1Current.UpdateValue = info.Output1_Current;
            Output1Voltage.UpdateValue = info.Output1_Voltage;
        }

        private void SetChannel2Values(ModuleSignalMessage info)
        {
            Input2PreSignal.UpdateValue = info.Input2_PreSignal;
            Input2PostSignal.UpdateValue = info.Input2_PostSignal;
            Output2Current.UpdateValue = info.Output2_Current;
            Output2Voltage.UpdateValue = info.Output2_Voltage;
        }

        /// <summary>
        /// The parameterless overloads pass updateOnly as false, so they always send the level to
        /// the device.
        /// </summary>
        private void SetChannel1Level()
        {
            SetLevel(1, Level1.Value, false);
        }

        private void SetChannel2Level()
        {
            SetLevel(2, Level2.Value, false);
        }

        private void SetChannel1Level(bool updateOnly)
        {
            SetLevel(1, Level1.Value, updateOnly);
        }

        private void SetChannel2Level(bool updateOnly)
        {
            SetLevel(2, Level2.Value, updateOnly);
        }

        private void SetLevel(int channel, double level, bool updateOnly)
        {
            DeviceState state = DeviceState.GetInstance();
            // The new level is stored before GetLevelValue is read, so the string sent already
            // includes it.
            state.SetLevel(CurrentModule, channel, level);

            if (!updateOnly)
            {
                string levelValue = state.GetLevelValue();

                CommandBus.Execute(new IBusCommand(1, 80, levelValue));
            }
        }
    }
}
