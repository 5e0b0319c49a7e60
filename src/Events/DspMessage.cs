/*
 * Carries one DSP parameter notice: its DspType is fixed at construction, while channel,
 * parameter, number and value are settable afterwards.
 */
using AmpMonitor.Device;

namespace AmpMonitor.Events
{
    public class DspMessage
    {
        public DspMessage(DspType dspType)
        {
            DspType = dspType;
        }

        public virtual DspType DspType { get; private set; }
        public virtual int ChannelNumber { get; set; }
        public virtual string Parameter { get; set; }
        public virtual string Number { get; set; }
        public virtual string Value { get; set; }
    }
}
