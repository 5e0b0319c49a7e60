/*
 * Holds a tap array, allocated as 400 zeros, plus clip and hold-count values.
 */
namespace AmpMonitor.Device
{
	public sealed class CrunchedFir
	{
		public CrunchedFir()
		{
			Taps = new double[400];
		}

		public double[] Taps { get; set; }
		public double Clip { get; set; }
		public double HoldCount { get; set; }
	}
}
