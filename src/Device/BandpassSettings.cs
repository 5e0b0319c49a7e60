/*
 * Holds the parameters of one band-pass filter stage. Frequency, gain, the high- or low-pass
 * choice, order and bypass come from the constructor; the other fields start from fixed defaults.
 * Sample rate and block size are their string defaults multiplied by the shared static
 * ScaleFactor.
 */
using System.Globalization;

namespace AmpMonitor.Device
{
	public class BandPassSettings
	{
		/// <summary>
		/// Const fields are compile-time values, so this static initializer can use PScaleFactor
		/// even though it is declared below.
		/// </summary>
		public static float ScaleFactor = float.Parse(PScaleFactor);
		const string PScaleFactor = "1";
		const string PSampleRate = "48000";
		const string PBlockSize = "16";
		const string PRampTimeConstant = ".075";
		const string PClipHoldTime = "1";
		const string PMaxOrder = "4";

		/// <summary>
		/// ScaleFactor is read each time an instance is built, so changing it affects only
		/// instances created afterwards.
		/// </summary>
		public float BlockSize = float.Parse(PBlockSize) * ScaleFactor;
		public bool Bypass;
		public float ClipHoldTime = float.Parse(PClipHoldTime);
		public double Frequency;
		public double Gain;
		public int LowPass;
		public int MaxOrder = int.Parse(PMaxOrder);
		public double QFactor = 0.707;
		public float RampTimeConstant = float.Parse(PRampTimeConstant, CultureInfo.InvariantCulture);
		public float SampleRate = float.Parse(PSampleRate) * ScaleFactor;
		public int Slope;
		public int Type = 1;

		public BandPassSettings(double freq, double gain, bool isHighPass, int order, bool bypass)
		{
			Frequency = freq;
			Gain = gain;

           
			// The flag is inverted into an int: 1 means low-pass and 0 means high-pass.
			LowPass = isHighPass ? 0 : 1;
			Slope = order;
			Bypass = bypass;
		}
	}
}
