/*
 * Carries one message's command echo, data, argument count and up to two arguments as settable
 * virtual properties.
 */
namespace AmpMonitor.Events
{
    public class HmiMessage
    {
        public virtual string CommandEcho { get; set; }

        public virtual string Data { get; set; }

        public virtual int NumberOfArguments { get; set; }

        public virtual string FirstArgument { get; set; }

        public virtual string SecondArgument { get; set; }
    }
}
