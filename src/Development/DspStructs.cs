namespace AmpMonitor.Development
{
    /// <summary>
    /// One DSP parameter: its crunched value and where it sits in the parameter map.
    /// </summary>
    public struct dsp_var
    {
        public int val;
        public int offset;
        public string mode;
    }

    public struct meter_var
    {
        public int offset;
        public string mode;
    }

    public struct par_eq
    {
        public dsp_var a, b, g, hold_count, clip, minus_one, ramp;
    }

    public struct filter
    {
        public dsp_var a_1, a_2, b_1, b_2, c_1, c_2, k, clip;
    }

    public struct sine_gen
    {
        public dsp_var omega, gain;
    }
}
