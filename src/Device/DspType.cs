namespace AmpMonitor.Device
{
    /// <summary>
    /// The DSP block a reply is about, in the order of DspResponse's type digits.
    /// </summary>
    public enum DspType
    {
        Ducker,
        Compressor,
        Mixer,
        Router,
        Parametric,
        Sine
    }
}
