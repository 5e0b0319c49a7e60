/*
 * Holds peak decay, RMS response, peak hold and infinite-hold values as doubles. The constructor
 * creates the RMS, RMSHold, Peak and PeakHold lists empty, so they are not null after
 * construction.
 */
using System.Collections.Generic;

namespace AmpMonitor.Device
{
	public class UncrunchedRMS
	{
		public UncrunchedRMS()
		{
			RMS = new List<double>();
			RMSHold = new List<double>();
			Peak = new List<double>();
			PeakHold = new List<double>();
		}

		public double PeakDecayTime { get; set; }

		public double RMSResponseTime { get; set; }

		public double PeakHoldTime { get; set; }

		public double InfinitePeakHold { get; set; }

		public List<double> RMS { get; set; }

		public List<double> RMSHold { get; set; }

		public List<double> Peak { get; set; }

		public List<double> PeakHold { get; set; }
	}
}
