namespace AmpMonitor.Model
{
    /// <summary>
    /// State of a lamp; Off is every lamp's default.
    /// </summary>
    public enum TriStateEnum
    {
        Off,
        Green,
        Yellow,
        Red
    }
}
