namespace AmpMonitor.Device.Commands
{
    /// <summary>
    /// Command numbers of AuxCommand; the replies "900N…" come back as AuxillaryMessage. 4 is the
    /// status poll.
    /// </summary>
    public static class AuxillaryCommands
    {
        public const int IpAddress = 1;
        public const int MacAddress = 2;
        public const int SetIpAddress = 3;
    }
}
