/*
 * Holds eleven double leveler values with no logic. Compared with the crunched leveler, it has no
 * ramp and exposes AmbientRMS and GainMeter.
 */
namespace AmpMonitor.Device
{
	public class UncrunchedGAPAmbientSenseLeveler
	{
		public double GAPThreshold { get; set; }
		public double SenseDelayTime { get; set; }
		public double AmbientThreshold { get; set; }
		public double Ratio { get; set; }
		public double MaxGain { get; set; }
		public double MinGain { get; set; }
		public double ResponseTime { get; set; }
		public double Bypass { get; set; }
		public double NowSensing { get; set; }
		public double AmbientRMS { get; set; }
		public double GainMeter { get; set; }
	}
}
