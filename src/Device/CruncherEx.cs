/*
 * Converts doubles to and from fixed-point values scaled by 2 to the power fractionalBits.
 */
using System;

namespace AmpMonitor.Device
{
	public static class CruncherEx
	{
		public static int ToCobraNet(this double value, int fractionalBits)
		{
			// The cast truncates toward zero: 1.5 with 4 bits gives 24, and -0.03 gives 0.
			return (int)(value * Math.Pow(2, fractionalBits));
		}

		public static double FromCobraNet(this int value, int fractionalBits)
		{
			return value / Math.Pow(2, fractionalBits);
		}

		public static double FromCobraNet(this double value, int fractionalBits)
		{
			return value / Math.Pow(2, fractionalBits);
		}
	}
}
