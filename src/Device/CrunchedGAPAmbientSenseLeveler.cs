/*
 * Plain holder of twelve double properties with no logic. Thresholds, ratio, gain limits and ramp
 * sit beside the now-sensing, ambient level and applied gain values, and the class only stores
 * what callers set.
 */
namespace AmpMonitor.Device
{
	public class CrunchedGAPAmbientSenseLeveler
	{
		public double GAPThresholdDSP { get; set; }
		public double SenseDelayTimeDSP { get; set; }
		public double AmbientThresholdDSP { get; set; }
		public double RatioDSP { get; set; }
		public double MaxGainDSP { get; set; }
		public double MinGainDSP { get; set; }
		public double ResponseTimeDSP { get; set; }
		public double BypassDSP { get; set; }
		public double RampDSP { get; set; }
		public double NowSensingDSP { get; set; }
		public double AmbientLevelDSP { get; set; }
		public double AppliedGainDSP { get; set; }
	}
}
