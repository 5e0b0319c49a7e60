/*
 * Holds a set of Mal values with no logic. It has three per-slot double arrays for bypass, open
 * state and priority, plus scalar doubles for gate, threshold, noise and nom settings. Compared
 * with CrunchedMal, it adds background, mic gain, nom response time and nom attenuation step
 * values, and keeps GainStep as a double.
 */
namespace AmpMonitor.Device
{
	public sealed class UncrunchedMal
	{
		/// <summary>
		/// Each array starts as 16 zeros; a setter can replace it with an array of another length.
		/// </summary>
		public UncrunchedMal()
		{
			Bypass = new double[16];
			Open = new double[16];
			PriorityArray = new double[16];
		}

		public double[] Bypass { get; set; }

		public double[] Open { get; set; }

		public double[] PriorityArray { get; set; }

		public double BackgroundIntGain { get; set; }

		public double BackgroundLevel { get; set; }

		public double Priority { get; set; }

		public double GainStep { get; set; }

		public double GateDepth { get; set; }

		public double GateHoldTime { get; set; }

		public double LastMicOn { get; set; }

		public double MasterOn { get; set; }

		public double MaxOpen { get; set; }

		public double MicResponseTime { get; set; }

		public double MicThreshold { get; set; }

		public double MicThresholdSquared { get; set; }

		public double MicGain { get; set; }

		public double Noise { get; set; }

		public double NoiseGain { get; set; }

		public double Nom { get; set; }

		public double NomResponseTime { get; set; }

		public double NomGainInd { get; set; }

		public double NomAttenuationStep { get; set; }

		public double PeakTimeConstant { get; set; }

		public double Ramp { get; set; }
	}
}
