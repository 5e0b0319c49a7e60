/*
 * Plain containers for the parameter map: the config holds its devices, and each device holds its
 * coefficients. Coefficient fields stay as the text that was read, so offset and fraction bits
 * need parsing before use.
 */
using System.Collections.Generic;

namespace AmpMonitor.Device
{
    /// <summary>
    /// The parameter map as Cruncher.LoadXmlFile reads it from MTS_AMP_DSP.xml.
    /// </summary>
    public struct DspConfigInfo
    {
        public List<DspConfigDevice> Devices;
        public string Signature;
        public string ProjectName;
        public string date_time;
        public int CtlImageStart;
        public int CtlImageLength;
    }

    public struct DspConfigDevice
    {
        public List<DspConfigCoefficient> Coefficients;
        public string ID;
        public string Title;
        public string type;
        public string path;
    }

    public struct DspConfigCoefficient
    {
        public string Name;
        /// <summary>
        /// Text; parse it to get a numeric register offset.
        /// </summary>
        public string Offset;
        public string Mode;
        public string Signed;
        public string FractBits;
        public string Oid;
    }
}
