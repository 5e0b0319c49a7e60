/*
 * Exposes the temperature and three supply voltages as string view properties. They are refreshed
 * from each PowerSupplyMessage on the device message bus.
 */
namespace AmpMonitor.Features.Main
{
    using System;
    using System.Reactive.Linq;
    using AmpMonitor.Events;

    using AmpMonitor.Infrastructure;

    public class PowerSupplyDataView
    {
        public PowerSupplyDataView()
        {
            Temp = new ViewProperty<string>();

            V5 = new ViewProperty<string>();
            V15 = new ViewProperty<string>();
            Vcc = new ViewProperty<string>();

            // The subscription is started here and not stored, so it lasts as long as the message
            // bus keeps it.
            DeviceMessageBus.AsObservable<PowerSupplyMessage>().Do(Handle).Subscribe();
        }

        public virtual ViewProperty<string> Temp { get; private set; }

        public virtual ViewProperty<string> V5 { get; private set; }

        public virtual ViewProperty<string> V15 { get; private set; }

        public virtual ViewProperty<string> Vcc { get; private set; }

        private void Handle(PowerSupplyMessage info)
        {
            // "F0" rounds to a whole number, so 12.6 is shown as "13".
            Temp.UpdateValue = info.Temperature.ToString("F0");
            V5.UpdateValue = info.FiveVolt.ToString("F0");
            V15.UpdateValue = info.FifteenVolt.ToString("F0");
            Vcc.UpdateValue = info.Vcc.ToString("F0");
        }
    }
}
