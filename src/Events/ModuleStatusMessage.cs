using AmpMonitor.Model;

namespace AmpMonitor.Events
{
    /// <summary>
    /// One module's status flags; each holds its masked bit, so non-zero means set.
    /// </summary>
    public class ModuleStatusMessage
    {
        public virtual Module MessageModule { get; set; }
        public virtual int DC1 { get; set; }
        public virtual int DC2 { get; set; }
        public virtual int Clip1 { get; set; }
        public virtual int Clip2 { get; set; }
        public virtual int SC1 { get; set; }
        public virtual int SC2 { get; set; }
        public virtual int Mute1 { get; set; }
        public virtual int Mute2 { get; set; }
        public virtual int HPF1 { get; set; }
        public virtual int HPF2 { get; set; }
        public virtual int Bridged { get; set; }
    }
}
