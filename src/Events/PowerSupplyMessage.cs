/*
 * Plain data holder for one power-supply reading: a temperature plus three supply values, as
 * doubles.
 */
namespace AmpMonitor.Events
{
    public class PowerSupplyMessage
    {
        public virtual double Temperature { get; set; }
        public virtual double FiveVolt { get; set; }
        public virtual double FifteenVolt { get; set; }
        public virtual double Vcc { get; set; }
    }
}
