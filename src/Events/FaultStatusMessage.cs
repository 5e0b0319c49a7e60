/*
 * Carries five virtual int status fields, from OvrVol and OvrCur to StandBy, with no logic.
 */
namespace AmpMonitor.Events
{
	public class FaultStatusMessage
	{
		public virtual int OvrVol { get; set; }
		public virtual int OvrCur { get; set; }
		public virtual int LocalRemote { get; set; }
		public virtual int Rs485Comm { get; set; }
		public virtual int StandBy { get; set; }        
	}
}
