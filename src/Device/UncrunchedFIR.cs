/*
 * Same shape as CrunchedFir: a 400-entry tap array, a clip value and a hold count.
 */
namespace AmpMonitor.Device
{
	public sealed class UncrunchedFir
	{
		public UncrunchedFir()
		{
			Taps = new double[400];
		}

		public double[] Taps { get; set; }
		public double Clip { get; set; }
		public double HoldCount { get; set; }
	}
}
