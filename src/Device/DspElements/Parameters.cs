/*
 * Selectors passed to the DSP element classes and the cruncher. Ducker.Update switches on
 * DuckerParameter and Mixer.Update switches on MixerParameter, while CruncherParameters uses int
 * constants rather than an enum.
 */
namespace AmpMonitor.Device.DspElements
{
    public enum CompressorParameter
    {
        Threshold,
        Ratio,
        Attack,
        Release,
        Bypass
    }

    public enum DuckerParameter
    {
        Threshold,
        Depth,
        Attack,
        Release,
        HoldTime,
        Bypass
    }

    public enum MixerParameter
    {
        Input1,
        Input2,
        Mix
    }

    public enum ParametricParameter
    {
        Bandwidth,
        Frequency,
        Gain
    }

    public enum FilterParameter
    {
        HP,
        LP
    }

    public enum PresetSendType
    {
        SendToSocket,
        SendToFile
    }

    public enum Rs485Devices
    {
        None,
        Stress
    }

    /// <summary>
    /// The controls of Cruncher.CruncherParaEq.
    /// </summary>
    public static class CruncherParameters
    {
        /// <summary>
        /// Plain ints, so any int compiles where one of these is expected.
        /// </summary>
        public const int A = 0;
        public const int B = 1;
        public const int Gain = 2;
    }
}
