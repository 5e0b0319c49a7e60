/*
 * Event payload reporting one channel's attenuation on a module, as a decibel value and its raw
 * integer.
 */
using AmpMonitor.Model;

namespace AmpMonitor.Events
{
    public class AttenuationMessage
    {
        public virtual Module CurrentModule { get; set; }

        public virtual int Channel { get; set; }

        public virtual double Decible { get; set; }
        
        public virtual int RawValue { get; set; }
    }
}
