/*
 * Holds peak and RMS coefficients, a hold count and an infinite-peak-hold value. The constructor
 * creates the MS, MSHold, PK and PKHold lists empty, so they are not null after construction.
 */
using System.Collections.Generic;

namespace AmpMonitor.Device
{
	public class CrunchedRMS
	{
		public CrunchedRMS()
		{
			this.MS = new List<double>();
			MSHold = new List<double>();
			PK = new List<double>();
			PKHold = new List<double>();
		}

		public double CoeffPeak { get; set; }

		public double CoeffRMS { get; set; }

		public double HoldCount { get; set; }

		public double InfinitePeakHold { get; set; }

		public List<double> MS { get; set; }

		public List<double> MSHold { get; set; }

		public List<double> PK { get; set; }

		public List<double> PKHold { get; set; }
	}
}
