/*
 * Treats only the integer 1 as true; every other value, including 2, gives false.
 */
namespace AmpMonitor.Infrastructure
{
    public static class IntEx
    {
        public static bool ToBool(this int i)
        {
            return i == 1;
        }
    }
}
