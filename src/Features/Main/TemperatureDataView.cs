/*
 * Keeps four text properties with module temperatures, updated from ModuleTemperatureMessage
 * events on the device message bus; each message writes only its own module's property.
 */
using System;
using System.Reactive.Linq;
using AmpMonitor.Events;
using AmpMonitor.Infrastructure;
using AmpMonitor.Model;

namespace AmpMonitor.Features.Main
{
    public class TemperatureDataView
    {
        public TemperatureDataView( )
        {
            Module1 = new ViewProperty<string>();
            Module2 = new ViewProperty<string>();
            Module3 = new ViewProperty<string>();
            Module4 = new ViewProperty<string>();

            // The returned subscription is not kept, so nothing here ever ends it.
            DeviceMessageBus.AsObservable<ModuleTemperatureMessage>().Do( Handle ).Subscribe();
        }

        public virtual ViewProperty<string> Module1 { get; private set; }
        public virtual ViewProperty<string> Module2 { get; private set; }
        public virtual ViewProperty<string> Module3 { get; private set; }
        public virtual ViewProperty<string> Module4 { get; private set; }

        private void Handle( ModuleTemperatureMessage info )
        {
            // "F0" rounds to a whole number, so 41.6 shows as "42"; a module outside these four
            // cases changes nothing.
            switch ( info.Module )
            {
                case Module.Module1:
                    Module1.UpdateValue = info.Temperature.ToString( "F0" );
                break;
                case Module.Module2:
                    Module2.UpdateValue = info.Temperature.ToString( "F0" );
                break;
                case Module.Module3:
                    Module3.UpdateValue = info.Temperature.ToString( "F0" );
                break;
                case Module.Module4:
                    Module4.UpdateValue = info.Temperature.ToString( "F0" );
                break;
            }
        }
    }
}
