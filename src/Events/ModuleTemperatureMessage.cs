using AmpMonitor.Model;

namespace AmpMonitor.Events
{
    /// <summary>
    /// One module's temperature, in degrees.
    /// </summary>
    public class ModuleTemperatureMessage
    {
        public virtual Module Module { get; set; }

        public virtual int Temperature { get; set; }
    }
}
