/*
 * Decodes a module-presence bit mask into four flags and counts the flags that are set. Bits 0x80,
 * 0x40, 0x20 and 0x10 mark modules 1 to 4, and all other bits are ignored.
 */
namespace AmpMonitor.Model
{
    public class ActiveModules
    {
        public ActiveModules(int moduleValue)
        {
            // Example: 0xA0 sets Module1 and Module3, so GetTotalActiveModules returns 2; 0x0F
            // sets none and returns 0.
            Module1 = (((mModule1 & moduleValue) == 0) ? false : true);
            Module2 = (((mModule2 & moduleValue) == 0) ? false : true);
            Module3 = (((mModule3 & moduleValue) == 0) ? false : true);
            Module4 = (((mModule4 & moduleValue) == 0) ? false : true);
        }

        public virtual bool Module1 
        { get; private set; }

        public virtual bool Module2 
        { get; private set; }

        public virtual bool Module3 
        { get; private set; }

        public virtual bool Module4 
        { get; private set; }

        private const byte mModule1 = 0x80;
        private const byte mModule2 = 0x40;
        private const byte mModule3 = 0x20;
        private const byte mModule4 = 0x10;

        public int GetTotalActiveModules()
        {
            int total = 0;
            if (Module1)
            {
                total++;
            }

            if (Module2)
            {
                total++;
            }

            if (Module3)
            {
                total++;
            }

            if (Module4)
            {
                total++;
            }

            return total;
        }
    }
}
