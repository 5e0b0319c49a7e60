/*
 * Holds a set of Agc values as virtual double properties with no logic. It stores whatever it is
 * given, and subclasses can override any member.
 */
namespace AmpMonitor.Device
{
	public class CrunchedAgc
	{
		public virtual double BypassDsp { get; set; }

		public virtual double GainDsp { get; set; }

		public virtual double GainStepDsp { get; set; }

		public virtual double MaxGainDsp { get; set; }

		public virtual double RecoveryDsp { get; set; }

		public virtual double RecoveryTimeDsp { get; set; }

		public virtual double SensingDsp { get; set; }

		public virtual double TargetLevelDsp { get; set; }

		public virtual double ThresholdDsp { get; set; }

		public virtual double Ramp { get; set; }
	}
}
