namespace AmpMonitor.Model
{
    /// <summary>
    /// The four amplifier modules, numbered 0 to 3.
    /// </summary>
    public enum Module
    {
        Module1,
        Module2,
        Module3,
        Module4
    }
}
