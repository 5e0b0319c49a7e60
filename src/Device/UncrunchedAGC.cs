/*
 * Holds a set of Agc values as virtual double properties with no logic. Even flags such as Bypass
 * and RecoveryEnable are kept as doubles.
 */
namespace AmpMonitor.Device
{
	public class UncrunchedAgc
	{
		public virtual double SideThreshold { get; set; }

		public virtual double TargetLevel { get; set; }

		public virtual double RecoveryTime { get; set; }

		public virtual double RecoveryEnable { get; set; }

		public virtual double MaxGain { get; set; }

		public virtual double ResponseTime { get; set; }

		public virtual double Bypass { get; set; }

		public virtual double GainMeter { get; set; }

		public virtual double NowSensing { get; set; }
	}
}
