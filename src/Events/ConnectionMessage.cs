/*
 * Pairs a ConnectionEventType with descriptive text; both properties are virtual.
 */
namespace AmpMonitor.Events
{
	public class ConnectionMessage
	{
		public virtual ConnectionEventType ConnectionEvent { get; set; }
		public virtual string EventMessage { get; set; }		
	}
}
