/*
 * Event payload pairing an integer command code with a string of data.
 */
namespace AmpMonitor.Events
{
    public class AuxillaryMessage
    {
        public virtual int Command { get; set; }

        public virtual string Data { get; set; }
    }
}
