/*
 * Pulls one module's eight readings out of the swapped signal text, at a position set by the
 * module's enum value. The four input signals are converted to decibels by LevelToDecibles;
 * currents and voltages keep the raw integer from GetInteger. Every value is fixed at
 * construction.
 */
using AmpMonitor.Infrastructure;
using AmpMonitor.Model;

namespace AmpMonitor.Events
{
    /// <summary>
    /// One module's signal readings, read from the byte-swapped signal data: after the
    /// two-character active-module mask each module has 8 bytes, input 1 pre and post, output 1
    /// current and voltage, then the same for channel 2.
    /// </summary>
    public class ModuleSignalMessage : ParseBase
    {
        /// <summary>
        /// Lengths are counted in characters of the text, two per reading, so a module's eight
        /// readings take 16.
        /// </summary>
        private const int MaskLength = 2;
        private const int ModuleLength = 16;

        public ModuleSignalMessage(string swappedSignal, Module module, ActiveModules activeModules)
        {
            CurrentModule = module;
            // Module value 2 starts at 2 + 16 × 2 = 34 and reads pairs at 34, 36 and so on up to
            // 48.
            var start = MaskLength + ModuleLength * (int)module;

            Input1_PreSignal = LevelToDecibles(GetInteger(swappedSignal, start, 2));
            Input1_PostSignal = LevelToDecibles(GetInteger(swappedSignal, start + 2, 2));
            // Not converted: kept as the raw reading.
            Output1_Current = GetInteger(swappedSignal, start + 4, 2);
            Output1_Voltage = GetInteger(swappedSignal, start + 6, 2);

            Input2_PreSignal = LevelToDecibles(GetInteger(swappedSignal, start + 8, 2));
            Input2_PostSignal = LevelToDecibles(GetInteger(swappedSignal, start + 10, 2));
            Output2_Current = GetInteger(swappedSignal, start + 12, 2);
            Output2_Voltage = GetInteger(swappedSignal, start + 14, 2);
        }

        public virtual Module CurrentModule { get; private set; }

        public virtual double Input1_PreSignal { get; private set; }
        public virtual double Input1_PostSignal { get; private set; }
        public virtual double Output1_Current { get; private set; }
        public virtual double Output1_Voltage { get; private set; }

        public virtual double Input2_PreSignal { get; private set; }
        public virtual double Input2_PostSignal { get; private set; }
        public virtual double Output2_Current { get; private set; }
        public virtual double Output2_Voltage { get; private set; }
    }
}
