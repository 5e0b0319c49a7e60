/*
 * Holds one set of Mal values with no logic. It has three per-slot double arrays for bypass, open
 * state and priority, plus scalar values for thresholds, timing, gain and noise. GainStepDSP is
 * the only int; every other scalar is a double.
 */
namespace AmpMonitor.Device
{
	public sealed class CrunchedMal
	{
		/// <summary>
		/// Each array starts as 16 zeros, so slots 0 to 15 exist; a setter can swap in an array of
		/// another length.
		/// </summary>
		public CrunchedMal()
		{
			BypassDSP = new double[16];
			OpenDSP = new double[16];
			PriorityArrayDSP = new double[16];
		}

		public double[] BypassDSP { get; set; }

		public double[] OpenDSP { get; set; }

		public double[] PriorityArrayDSP { get; set; }

		public double Priority { get; set; }

		public int GainStepDSP { get; set; }

		public double GateDepthDSP { get; set; }

		public double GateHoldTimeDSP { get; set; }

		public double LastMicOnDSP { get; set; }

		public double MasterOn { get; set; }

		public double MaxOpenDSP { get; set; }

		public double MicResponseTimeDSP { get; set; }

		public double MicThresholdDSP { get; set; }

		public double MicThresholdSquaredDSP { get; set; }

		public double NoiseDSP { get; set; }

		public double NoiseGainDSP { get; set; }

		public double NomDSP { get; set; }

		public double NomGainIndDSP { get; set; }

		public double PeakTimeConstantDSP { get; set; }

		public double RampDSP { get; set; }
	}
}
