/*
 * Builds one shared model of the DSP's parameters and turns it, together with amplifier settings
 * and device state, into a paged preset string. Construction looks up the offset and mode of the
 * router, mixer, compressor, ducker, EQ and sine-generator parameters through Cruncher and keeps
 * them on per-channel element objects. SendDspPreset first calls DspPresetDump, which fills the
 * shared mDspDump and mDspControls buffers in a fixed element order. It then calls
 * DumpAmpSettings, which formats the public Tx/Rx fields and the device state. The result is a
 * 256-character header page followed by the dump, control and settings sections, each padded with
 * filler toward whole 256-character pages.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using AmpMonitor.Infrastructure;
using AmpMonitor.Model;

namespace AmpMonitor.Device.DspElements
{
    public class DspProcessor : Common
    {
// Constants:

        private const int        AttnPresetMode         = 1;

        private const int        NumAmps                = 8;
        private const int        NumSubCh               = 8;
        private const int        NumTransmitters        = 4;

        /// <summary>
        /// Page length used by every padding step in the preset: each section is extended with
        /// filler characters until its length reaches a multiple of this.
        /// </summary>
        private const int        PresetPageSizeBytes    = 256;
        private const int        PresetPartialTxPageSize   = 5;

        private const bool M1Active = true;
        private const bool M2Active = true;
        private const bool M3Active = true;
        private const bool M4Active = true;



        /// <summary>
        /// Single shared instance, created lazily by GetInstance.
        /// </summary>
        private static DspProcessor _instance; 
        /// <summary>
        /// Written verbatim into the state page as the second RS-485 field.
        /// </summary>
        public String Rs485Address = "96";
        /// <summary>
        /// Written as the first RS-485 field of the state page, one higher when it equals
        /// Rs485Devices.Stress.
        /// </summary>
        public int Rs485Bridge;
        /// <summary>
        /// Third RS-485 field of the state page; starts at 1.
        /// </summary>
        public int Rs485Master =1;  
        //variables used in preset generation

        public int ConductorPriorityValue;

        public int ModeRateControlValue;

        /// <summary>
        /// The public Tx/Rx arrays are read only by DumpAmpSettings, which writes one setting line
        /// per element. Rx arrays are indexed by sub-channel (8 entries) and Tx arrays by
        /// transmitter (4 entries).
        /// </summary>
        public int[] RxBundleValue = new int[NumSubCh];
        public int[] RxPriorityValue = new int[NumSubCh];
        public int[,] RxSubMapValue = new int[NumSubCh,NumSubCh];
        /// <summary>
        /// Holds the formatted setting lines; DumpAmpSettings fills and writes indices 0-165 and
        /// leaves the rest of the 200 slots alone.
        /// </summary>
        private readonly string[] mAmpPresetSettings = new string[200]; 
        public int[] TxBundleValue = new int[NumTransmitters];
        public int[] TxMaxUnicastValue = new int[NumTransmitters];
        public int[] TxPriorityValue = new int[NumTransmitters];
        public int[] TxSubCountValue = new int[NumTransmitters];

        /// <summary>
        /// Indexed by sub-channel; each value appears once per transmitter in the txSubFormat
        /// lines.
        /// </summary>
        public int[] TxSubFormatValue = new int[NumSubCh];
        public int[,] TxSubMapValue = new int[NumTransmitters,NumSubCh];
        public int[] TxUnicastValue = new int[NumTransmitters];

        /// <summary>
        /// Control text written by the elements' EncodeControls calls; SendDspPreset joins the
        /// non-null slots in index order.
        /// </summary>
        private String[] mDspControls = new String[50];

        /// <summary>
        /// Packed dump words filled by DspPresetDump, with the address in the upper 32 bits and the
        /// data in the lower 32, as SendDspPreset unpacks them. All element dumps together must fit
        /// in its 500 entries.
        /// </summary>
        private long[] mDspDump = new long[500];

        /// <summary>
        /// Number of mDspDump entries written by the last DspPresetDump; SendDspPreset reads only
        /// that many.
        /// </summary>
        private int mDspDumpSize;
        /// <summary>
        /// Maps a meter's parameter offset to a readable name for GetOffsetName; only CreateMeters
        /// fills it.
        /// </summary>
        private readonly ConcurrentDictionary<int,string> mReadonlyMap=new ConcurrentDictionary<int, string>();

        /// <summary>
        /// Private, so GetInstance is the only way to build the object; all parameter lookups run
        /// here, once.
        /// </summary>
        private DspProcessor()
        {
            CreateControls(NumSubCh);
        }

        public Router MatrixRouter { get; private set; }
        /// <summary>
        /// Each per-channel array holds NumSubCh (8) elements indexed by 0-based channel, while the
        /// device block names use channel+1.
        /// </summary>
        public Mixer[] Mixer { get; private set; }
        public Compressor[] Compressor { get; private set; }
        public Ducker[] Ducker { get; private set; }
        public ParametricEQ[] Peq { get; private set; }
        public Sine SineGen { get; private set; }

        /// <summary>
        /// Creates the instance on the first call under a lock on the type, so concurrent first
        /// calls still get one object; later calls return that same object.
        /// </summary>
        public static DspProcessor GetInstance()
        {
            lock (typeof(DspProcessor))
                return _instance ?? (_instance = new DspProcessor());
        }

        /// <summary>
        /// The router and sine generator come first, then one mixer, compressor, ducker and EQ per
        /// channel. CreateMeters runs last because it writes into the Compressor elements made in
        /// the loop.
        /// </summary>
        private void CreateControls(int numberOfChannels)
        {
            MatrixRouter = CreateRouter();
            SineGen = CreateSine();
            Mixer = new Mixer[numberOfChannels];
            Compressor = new Compressor[numberOfChannels];
            Ducker = new Ducker[numberOfChannels];
            Peq = new ParametricEQ[numberOfChannels];

            foreach (var i in Enumerable.Range(0, numberOfChannels))
            {
                Mixer[i] = CreateMixer(i);
                Compressor[i] = CreateCompressor(i);
                Ducker[i] = CreateDucker(i);
                Peq[i] = CreateParametricEq(i);
            }
            CreateMeters();
        }
        /// <summary>
        /// For each compressor, looks up pk_N (N = index+1) in the "Compressor/Meters" block,
        /// stores that offset and mode on the compressor's output meter, and records the offset as
        /// "output_meter_N". TryAdd keeps the first name if two meters share an offset.
        /// </summary>
        void CreateMeters()
        {
            var cruncher=Cruncher.GetInstance();
            for (int i = 0; i < Compressor.Length; i++)
            {
                var meterName=string.Format("pk_{0}", ( i + 1));
                var offset=cruncher.CruncherFindDeviceParameterOffset("Compressor/Meters",meterName).ToInt();
                Compressor[i].output_meter.offset = offset;
                Compressor[i].output_meter.mode = cruncher.CruncherFindDeviceParameterMode("Compressor/Meters", meterName);
                mReadonlyMap.TryAdd(offset,"output_meter_"+(i+1));
            }
        }
        /// <summary>
        /// Returns the recorded name for a meter offset, or text such as "Offset 42 was not found"
        /// for any other offset, so the result is never null.
        /// </summary>
        public string GetOffsetName(int offset)
        {
            string name;
            if (!mReadonlyMap.TryGetValue(offset,out name))
                name=string.Format("Offset {0} was not found", offset);
            return name;
        }
        /// <summary>
        /// Looks up 32 output selects (names output_select_1 to output_select_32 go into indices
        /// 0-31) and the ramp in the "25x32 Router" block. Meter inputs come from three separate
        /// meter blocks.
        /// </summary>
        private static Router CreateRouter()
        {
            var cruncher = Cruncher.GetInstance();
            var router = new Router();

            const string fmt = "output_select_{0}";
            for (int i = 1; i <= 32; i++)
            {
                var n = string.Format(fmt, i);

                router.OutputSelect[i - 1].offset = cruncher.CruncherFindDeviceParameterOffset("25x32 Router", n).ToInt();
                router.OutputSelect[i - 1].mode = cruncher.CruncherFindDeviceParameterMode("25x32 Router", n);
            }

            router.Ramp.offset = cruncher.CruncherFindDeviceParameterOffset("25x32 Router", "ramp").ToInt();
            router.Ramp.mode = cruncher.CruncherFindDeviceParameterMode("25x32 Router", "ramp");

            // Each pass looks up the same pk name in three meter blocks, which fill MeterInput
            // 0-7, 8-15 and 16-23 in turn.
            for (int k = 0; k < 8;k++ )
            {
                const string meterFormat = "pk_{0}";
                var meterName = string.Format(meterFormat, k+1);

                router.MeterInput[k].offset = cruncher.CruncherFindDeviceParameterOffset("Rtr_A1_15_Meters", meterName).ToInt();
                router.MeterInput[k].mode = cruncher.CruncherFindDeviceParameterMode("Rtr_A1_15_Meters", meterName);

                router.MeterInput[k + 8].offset = cruncher.CruncherFindDeviceParameterOffset("Rtr_CN1_8_Meters", meterName).ToInt();
                router.MeterInput[k + 8].mode = cruncher.CruncherFindDeviceParameterMode("Rtr_CN1_8_Meters", meterName);

                router.MeterInput[k + 16].offset = cruncher.CruncherFindDeviceParameterOffset("Rtr_CN9_16_Meters", meterName).ToInt();
                router.MeterInput[k + 16].mode = cruncher.CruncherFindDeviceParameterMode("Rtr_CN9_16_Meters", meterName);

            }
            return router;
        }

        /// <summary>
        /// Looks up the generator's omega and gain parameters in the "Sine" block.
        /// </summary>
        private static Sine CreateSine()
        {
            var cruncher = Cruncher.GetInstance();
            var sine = new Sine();
            sine.gen.omega.offset = cruncher.CruncherFindDeviceParameterOffset("Sine", "omega").ToInt();
            sine.gen.omega.mode = cruncher.CruncherFindDeviceParameterMode("Sine", "omega");
            sine.gen.gain.offset = cruncher.CruncherFindDeviceParameterOffset("Sine", "gain").ToInt();
            sine.gen.gain.mode = cruncher.CruncherFindDeviceParameterMode("Sine", "gain");

            return sine;
        }

        /// <summary>
        /// The 0-based index becomes a 1-based block number, so index 0 reads "Ducking/Mixer 1";
        /// four parameters are looked up there.
        /// </summary>
        private static Mixer CreateMixer(int index)
        {
            var cruncher = Cruncher.GetInstance();
            var mixer = new Mixer(index);
            const string fmt = "Ducking/Mixer {0}";
            var name = string.Format( fmt, index+1 );

            mixer.hold_count.offset = cruncher.CruncherFindDeviceParameterOffset(name,"hold_count").ToInt();
            mixer.hold_count.mode = cruncher.CruncherFindDeviceParameterMode(name, "hold_count");
            mixer.input_1_output_1_send.offset = cruncher.CruncherFindDeviceParameterOffset(name, "input_1_output_1_send").ToInt();
            mixer.input_1_output_1_send.mode = cruncher.CruncherFindDeviceParameterMode(name, "input_1_output_1_send");
            mixer.input_2_output_1_send.offset = cruncher.CruncherFindDeviceParameterOffset(name, "input_2_output_1_send").ToInt();
            mixer.input_2_output_1_send.mode = cruncher.CruncherFindDeviceParameterMode(name, "input_2_output_1_send");
            mixer.ramp.offset = cruncher.CruncherFindDeviceParameterOffset(name, "ramp").ToInt();
            mixer.ramp.mode = cruncher.CruncherFindDeviceParameterMode(name, "ramp");

            return mixer;
        }

        /// <summary>
        /// Uses the same numbering as the mixer: index 2 reads block "Compressor/Compressor
        /// 3/Compressor".
        /// </summary>
        private static Compressor CreateCompressor(int index)
        {
            var cruncher = Cruncher.GetInstance();
            var compressor = new Compressor(index);
            const string fmt = "Compressor/Compressor {0}/Compressor";
            var name = string.Format(fmt, index+1 );

            compressor.dsp_ratio.offset = cruncher.CruncherFindDeviceParameterOffset(name, "dsp_ratio").ToInt();
            compressor.dsp_ratio.mode = cruncher.CruncherFindDeviceParameterMode(name, "dsp_ratio");
            compressor.threshold.offset = cruncher.CruncherFindDeviceParameterOffset(name, "threshold").ToInt();
            compressor.threshold.mode = cruncher.CruncherFindDeviceParameterMode(name, "threshold");
            compressor.dsp_release.offset = cruncher.CruncherFindDeviceParameterOffset(name, "dsp_release").ToInt();
            compressor.dsp_release.mode = cruncher.CruncherFindDeviceParameterMode(name, "dsp_release");
            compressor.dsp_bypass.offset = cruncher.CruncherFindDeviceParameterOffset(name, "dsp_bypass").ToInt();
            compressor.dsp_bypass.mode = cruncher.CruncherFindDeviceParameterMode(name, "dsp_bypass");
            compressor.dsp_attack.offset = cruncher.CruncherFindDeviceParameterOffset(name, "dsp_attack").ToInt();
            compressor.dsp_attack.mode = cruncher.CruncherFindDeviceParameterMode(name, "dsp_attack");
            compressor.region.offset = cruncher.CruncherFindDeviceParameterOffset(name, "region").ToInt();
            compressor.region.mode = cruncher.CruncherFindDeviceParameterMode(name, "region");
            compressor.soft_knee.offset = cruncher.CruncherFindDeviceParameterOffset(name, "soft_knee").ToInt();
            compressor.soft_knee.mode = cruncher.CruncherFindDeviceParameterMode(name, "soft_knee");

            return compressor;
        }

        /// <summary>
        /// Looks up seven ducker parameters in "Ducking/Ducker N/Ducker" (N = index+1), then the
        /// ducker's input and key meters.
        /// </summary>
        private static Ducker CreateDucker(int index)
        {
            var cruncher = Cruncher.GetInstance();
            var ducker = new Ducker(index);
            var name = string.Format("Ducking/Ducker {0}/Ducker", index + 1);
            ducker.threshold.offset = cruncher.CruncherFindDeviceParameterOffset(name, "threshold").ToInt();
            ducker.threshold.mode = cruncher.CruncherFindDeviceParameterMode(name, "threshold");
            ducker.dsp_release.offset = cruncher.CruncherFindDeviceParameterOffset(name, "dsp_release").ToInt();
            ducker.dsp_release.mode = cruncher.CruncherFindDeviceParameterMode(name, "dsp_release");
            ducker.dsp_active.offset = cruncher.CruncherFindDeviceParameterOffset(name, "dsp_active").ToInt();
            ducker.dsp_active.mode = cruncher.CruncherFindDeviceParameterMode(name, "dsp_active");
            ducker.dsp_attack.offset = cruncher.CruncherFindDeviceParameterOffset(name, "dsp_attack").ToInt();
            ducker.dsp_attack.mode = cruncher.CruncherFindDeviceParameterMode(name, "dsp_attack");
            ducker.dsp_bypass.offset = cruncher.CruncherFindDeviceParameterOffset(name, "dsp_bypass").ToInt();
            ducker.dsp_bypass.mode = cruncher.CruncherFindDeviceParameterMode(name, "dsp_bypass");
            ducker.dsp_depth.offset = cruncher.CruncherFindDeviceParameterOffset(name, "dsp_depth").ToInt();
            ducker.dsp_depth.mode = cruncher.CruncherFindDeviceParameterMode(name, "dsp_depth");
            ducker.dsp_holdtime.offset = cruncher.CruncherFindDeviceParameterOffset(name, "dsp_hold_time").ToInt();
            ducker.dsp_holdtime.mode = cruncher.CruncherFindDeviceParameterMode(name, "dsp_hold_time");

            // Channels 0-3 use the A1_8 meter block and channels 4-7 use the A9_16 block.
            var mtrPath = (3 >= index) ? "Ducking/A1_8_Meters" : "Ducking/A9_16_Meters";

            // Within a block, index mod 4 = k picks input pk_(2k+1) and key pk_(2k+2). For
            // example, index 5 reads pk_3 and pk_4 from A9_16_Meters. An index outside 0-7 leaves
            // both meters unset.
            switch (index)
            {
                case 0:
                case 4:
                    ducker.meter_input.offset = cruncher.CruncherFindDeviceParameterOffset(mtrPath,"pk_1").ToInt();
                    ducker.meter_input.mode = cruncher.CruncherFindDeviceParameterMode(mtrPath, "pk_1");
                    ducker.meter_key.offset = cruncher.CruncherFindDeviceParameterOffset(mtrPath, "pk_2").ToInt();
                    ducker.meter_key.mode = cruncher.CruncherFindDeviceParameterMode(mtrPath, "pk_2");
                    break;

                case 1:
                case 5:
                    ducker.meter_input.offset = cruncher.CruncherFindDeviceParameterOffset(mtrPath, "pk_3").ToInt();
                    ducker.meter_input.mode = cruncher.CruncherFindDeviceParameterMode(mtrPath, "pk_3");
                    ducker.meter_key.offset = cruncher.CruncherFindDeviceParameterOffset(mtrPath, "pk_4").ToInt();
                    ducker.meter_key.mode = cruncher.CruncherFindDeviceParameterMode(mtrPath, "pk_4");
                    break;

                case 2:
                case 6:
                    ducker.meter_input.offset = cruncher.CruncherFindDeviceParameterOffset(mtrPath, "pk_5").ToInt();
                    ducker.meter_input.mode = cruncher.CruncherFindDeviceParameterMode(mtrPath, "pk_5");
                    ducker.meter_key.offset = cruncher.CruncherFindDeviceParameterOffset(mtrPath, "pk_6").ToInt();
                    ducker.meter_key.mode = cruncher.CruncherFindDeviceParameterMode(mtrPath, "pk_6");
                    break;

                case 3:
                case 7:
                    ducker.meter_input.offset = cruncher.CruncherFindDeviceParameterOffset(mtrPath, "pk_7").ToInt();
                    ducker.meter_input.mode = cruncher.CruncherFindDeviceParameterMode(mtrPath, "pk_7");
                    ducker.meter_key.offset = cruncher.CruncherFindDeviceParameterOffset(mtrPath, "pk_8").ToInt();
                    ducker.meter_key.mode = cruncher.CruncherFindDeviceParameterMode(mtrPath, "pk_8");
                    break;
            }
            return ducker;
        }

        /// <summary>
        /// Looks up eight bands, each in "EQ/Parametric C B" with 1-based channel C and band B
        /// (index 2, band 0 gives "EQ/Parametric 3 1"). The high-pass and low-pass filters follow
        /// and share one field set.
        /// </summary>
        private static ParametricEQ CreateParametricEq(int index) {
		    var cruncher = Cruncher.GetInstance();
            var peq = new ParametricEQ(index);
            const int numEq = 8;
            for (int e = 0; e< numEq; e++) {
                var bandName = string.Format("EQ/Parametric {0} {1}", (index+1), (e+1));

                peq.eq[e].a.offset = cruncher.CruncherFindDeviceParameterOffset(bandName, "a").ToInt();
                peq.eq[e].a.mode = cruncher.CruncherFindDeviceParameterMode(bandName, "a");
                peq.eq[e].b.offset = cruncher.CruncherFindDeviceParameterOffset(bandName, "b").ToInt();
                peq.eq[e].b.mode = cruncher.CruncherFindDeviceParameterMode(bandName, "b");
                peq.eq[e].hold_count.offset = cruncher.CruncherFindDeviceParameterOffset(bandName, "hold_count").ToInt();
                peq.eq[e].hold_count.mode = cruncher.CruncherFindDeviceParameterMode(bandName, "hold_count");
                peq.eq[e].clip.offset = cruncher.CruncherFindDeviceParameterOffset(bandName, "clip").ToInt();
                peq.eq[e].clip.mode = cruncher.CruncherFindDeviceParameterMode(bandName, "clip");
                peq.eq[e].minus_one.offset = cruncher.CruncherFindDeviceParameterOffset(bandName,"minus_one").ToInt();
                peq.eq[e].minus_one.mode = cruncher.CruncherFindDeviceParameterMode(bandName, "minus_one");
                peq.eq[e].g.offset = cruncher.CruncherFindDeviceParameterOffset(bandName,"g").ToInt();
                peq.eq[e].g.mode = cruncher.CruncherFindDeviceParameterMode(bandName, "g");
                    peq.eq[e].ramp.offset = cruncher.CruncherFindDeviceParameterOffset(bandName,"ramp").ToInt();
                peq.eq[e].ramp.mode = cruncher.CruncherFindDeviceParameterMode(bandName, "ramp");
            }

            var highPassName = string.Format("EQ/HP {0}", (index+1));
            peq.highPass.a_1.offset = cruncher.CruncherFindDeviceParameterOffset(highPassName, "a_1").ToInt();
            peq.highPass.a_1.mode = cruncher.CruncherFindDeviceParameterMode(highPassName, "a_1");
            peq.highPass.a_2.offset = cruncher.CruncherFindDeviceParameterOffset(highPassName, "a_2").ToInt();
            peq.highPass.a_2.mode = cruncher.CruncherFindDeviceParameterMode(highPassName, "a_2");
            peq.highPass.b_1.offset = cruncher.CruncherFindDeviceParameterOffset(highPassName, "b_1").ToInt();
            peq.highPass.b_1.mode = cruncher.CruncherFindDeviceParameterMode(highPassName, "b_1");
            peq.highPass.b_2.offset = cruncher.CruncherFindDeviceParameterOffset(highPassName, "b_2").ToInt();
            peq.highPass.b_2.mode = cruncher.CruncherFindDeviceParameterMode(highPassName, "b_2");
            peq.highPass.c_1.offset = cruncher.CruncherFindDeviceParameterOffset(highPassName, "c_1").ToInt();
            peq.highPass.c_1.mode = cruncher.CruncherFindDeviceParameterMode(highPassName, "c_1");
            peq.highPass.c_2.offset = cruncher.CruncherFindDeviceParameterOffset(highPassName, "c_2").ToInt();
            peq.highPass.c_2.mode = cruncher.CruncherFindDeviceParameterMode(highPassName, "c_2");
            peq.highPass.k.offset = cruncher.CruncherFindDeviceParameterOffset(highPassName, "k").ToInt();
            peq.highPass.k.mode = cruncher.CruncherFindDeviceParameterMode(highPassName, "k");
            peq.highPass.clip.offset = cruncher.CruncherFindDeviceParameterOffset(highPassName, "clip").ToInt();
            peq.highPass.clip.mode = cruncher.CruncherFindDeviceParameterMode(highPassName, "clip");

            var lowPassName = string.Format("EQ/LP {0}", ( index+1));
            peq.lowPass.a_1.offset = cruncher.CruncherFindDeviceParameterOffset(lowPassName, "a_1").ToInt();
            peq.lowPass.a_1.mode = cruncher.CruncherFindDeviceParameterMode(lowPassName, "a_1");
            peq.lowPass.a_2.offset = cruncher.CruncherFindDeviceParameterOffset(lowPassName, "a_2").ToInt();
            peq.lowPass.a_2.mode = cruncher.CruncherFindDeviceParameterMode(lowPassName, "a_2");
            peq.lowPass.b_1.offset = cruncher.CruncherFindDeviceParameterOffset(lowPassName, "b_1").ToInt();
            peq.lowPass.b_1.mode = cruncher.CruncherFindDeviceParameterMode(lowPassName, "b_1");
            peq.lowPass.b_2.offset = cruncher.CruncherFindDeviceParameterOffset(lowPassName, "b_2").ToInt();
            peq.lowPass.b_2.mode = cruncher.CruncherFindDeviceParameterMode(lowPassName, "b_2");
            peq.lowPass.c_1.offset = cruncher.CruncherFindDeviceParameterOffset(lowPassName, "c_1").ToInt();
            peq.lowPass.c_1.mode = cruncher.CruncherFindDeviceParameterMode(lowPassName, "c_1");
            peq.lowPass.c_2.offset = cruncher.CruncherFindDeviceParameterOffset(lowPassName, "c_2").ToInt();
            peq.lowPass.c_2.mode = cruncher.CruncherFindDeviceParameterMode(lowPassName, "c_2");
            peq.lowPass.k.offset = cruncher.CruncherFindDeviceParameterOffset(lowPassName, "k").ToInt();
            peq.lowPass.k.mode = cruncher.CruncherFindDeviceParameterMode(lowPassName, "k");
            peq.lowPass.clip.offset = cruncher.CruncherFindDeviceParameterOffset(lowPassName, "clip").ToInt();
            peq.lowPass.clip.mode = cruncher.CruncherFindDeviceParameterMode(lowPassName, "clip");

		    return peq;
        }

        /// <summary>
        /// Serialises the elements in a fixed order: router, then mixer, compressor, ducker and EQ
        /// for each channel in turn, then the sine generator. Each DumpDSPData returns the next
        /// free mDspDump index and each EncodeControls the next free mDspControls index, so
        /// reordering the chain changes the preset layout. The buffers are overwritten in place,
        /// not cleared.
        /// </summary>
        public void DspPresetDump(int presetNum)
        {
            int dspOffset = 0;
            int j = 0;

            dspOffset = MatrixRouter.DumpDspData(ref mDspDump, dspOffset);
            j = MatrixRouter.EncodeControls(ref mDspControls, j);
            foreach (var c in Enumerable.Range(0, NumSubCh))
            {
                dspOffset = Mixer[c].DumpDSPData(ref mDspDump, dspOffset);
                j = Mixer[c].EncodeControls(ref mDspControls, j);

                dspOffset = Compressor[c].DumpDSPData(ref mDspDump, dspOffset);
                j = Compressor[c].EncodeControls(ref mDspControls, j);

                dspOffset = Ducker[c].DumpDSPData(ref mDspDump, dspOffset);
                j = Ducker[c].EncodeControls(ref mDspControls, j);

                dspOffset = Peq[c].DumpDSPData(ref mDspDump, dspOffset);
                j = Peq[c].EncodeControls(ref mDspControls, j);
            }

            dspOffset = SineGen.DumpDSPData(ref mDspDump, dspOffset);
            j = SineGen.EncodeControls(ref mDspControls, j);

            mDspDumpSize = dspOffset;
        }


        /// <summary>
        /// Dump current amplifier settings to output stream
        /// </summary>
        /// <returns>Number of variables dumped</returns>
        public int DumpAmpSettings(ref String pStr)
		  {
            // The index is the mute-pair value computed below. Entries 4 and 5 repeat "2" and "3",
            // so each pair yields one character from 0 to 3.
            string[] muteStateText = new[] { "0", "1", "2", "3", "2", "3" };

            // Setting lines sit at fixed indices: 0-19 hold five per transmitter, 20 the mode rate
            // control, 21-52 txSubFormat, 53-84 txSubMap, 85-100 rxBundle/rxPriority pairs,
            // 101-164 rxSubMap and 165 the conductor priority, 166 lines in all.
            for (int j=0; j<NumTransmitters; j++) {
                mAmpPresetSettings[(j*5)] = @"txBundle "+j+" "+TxBundleValue[j];
                mAmpPresetSettings[1+(j*5)] = @"txPriority "+j+" "+TxPriorityValue[j];
                mAmpPresetSettings[2+(j*5)] = @"txUnicastMode "+j+" "+TxUnicastValue[j];
                mAmpPresetSettings[3+(j*5)] = @"txMaxUnicast "+j+" "+TxMaxUnicastValue[j];
                mAmpPresetSettings[4+(j*5)] = @"txSubCount "+j+" "+TxSubCountValue[j];
            }
            mAmpPresetSettings[20] = @"modeRateControl "+ModeRateControlValue;
            for (int i = 0; i < NumTransmitters; i++) {
                for (int j = 0; j < NumSubCh; j++) {
                    // Index 21 + transmitter*8 + sub-channel: transmitter 3 with sub-channel 7
                    // gives 52, the last slot of this block.
                    mAmpPresetSettings[(21 + (i*8) + j)] = @"txSubFormat " + j + " " + i + " " +TxSubFormatValue[j];
                }
            }
            for (int i = 0; i < NumSubCh; i++) {
                for (int j = 0; j < NumTransmitters; j++) {
                    // Index 53 + sub-channel*4 + transmitter: sub-channel 7 with transmitter 3
                    // gives 84.
                    mAmpPresetSettings[(53 + ( i * 4 ) + j)] = @"txSubMap " + j + " " + i + " " + TxSubMapValue[j,i];
                }
            }
            for (int i=0; i<NumSubCh; i++) {
                mAmpPresetSettings[85+(i*2)] = @"rxBundle "+i+" "+RxBundleValue[i];
                mAmpPresetSettings[85+(i*2)+1] = @"rxPriority "+i+" "+RxPriorityValue[i];
            }
            for (int i = 0; i < NumSubCh; i++) {
                for (int j = 0; j < NumSubCh; j++) {
                    // Index 101 + i*8 + j ends at 164 when i and j are both 7.
                    mAmpPresetSettings[101 + (i * 8 ) + j] = @"rxSubMap " + j + " " + i + " " + RxSubMapValue[j,i];
                }
            }
            mAmpPresetSettings[165] = @"conductorPriority "+ConductorPriorityValue;

            // Each line gets a tab and is padded with '0' to 32 characters. For example,
            // "modeRateControl 3" plus the tab is 18 characters and gets 14 zeros. A line of 32 or
            // more characters gets no padding.
            for (var i = 0; i < 166; i++)	{
                var writeToDevice=mAmpPresetSettings[i]+"\t";
                var offset=32-writeToDevice.Length;
                for (var j = 0; j < offset; j++)
                    writeToDevice+="0";
                pStr += writeToDevice;
            }
            // Padding uses the whole pStr length, including anything the caller passed in.
            // Starting from an empty string, the 166 lines make 5312 characters, 192 past a page
            // boundary, so 64 zeros are added. A length already at a multiple of 256 gets a full
            // page of zeros.
            var fill=pStr.Length;
            //page padding
            var pagePadding = PresetPageSizeBytes-(fill%PresetPageSizeBytes);
            for (var i = 0;i < pagePadding;i++)
                pStr+= '0';
            //device state locals
            var attenLevel = "";
            // The state page starts with the device state's current level text followed by a tab.
            UpdateAttenuationLevel(AttnPresetMode, ref attenLevel);
            attenLevel += '\t';
            var statePage=attenLevel;
            // The first two characters of the level-plus-tab text, then "1", start the next field.
            // This needs the level text to have at least one character; otherwise Substring
            // throws.
            var writeDevicePreset= attenLevel.Substring(0, 2) + "1";

            var mute = DeviceState.GetInstance().OutputMutes;

            for (int m = 0; m < 4; m++ ) {
                // Each pair of output mutes becomes a 0-3 state: the first flag gives bit 0 and
                // the second gives bit 1 (2 shifted left gives 4, which is masked to 2 through the
                // OR with the byte 2<<1). This rests on muteStateText holding a value at every index
                // reached.
                var muteState = BoolToStateByte( mute[m*2], 1, 0 ) | (BoolToStateByte( mute[m*2+1], 2, 0 ) << 1 );
                // With only the second mute of a pair set, muteState is 0 | (2 << 1) = 4, which
                // this table turns into "2". With both set it is 5, giving "3".
                writeDevicePreset += muteStateText[muteState];
            }

            writeDevicePreset += '\t';
            statePage += writeDevicePreset;
            // A bridge value equal to Rs485Devices.Stress is written one higher; any other value
            // is written unchanged.
            var bridge=Rs485Bridge;bridge= bridge==(int)Rs485Devices.Stress?bridge+1:bridge;
            var rs485 = bridge+ "" + '\t';
            rs485 += Rs485Address + '\t';
            rs485 += Rs485Master;
            statePage += rs485;
            fill = statePage.Length;
            // Pads the state page to 256 characters; a page already that long gets nothing added.
            for (int i = 0; i < PresetPageSizeBytes - fill; ++i)
                statePage += "0";
            pStr += statePage;
            // Always reports 166, the number of setting lines, which SendDspPreset puts in the
            // header.
            return 166;
        }
        private static byte BoolToStateByte(bool state, byte trueByte, byte falseByte) { return state ? trueByte : falseByte; }

        /// <summary>
        /// Replaces command with the device state's current level text rather than appending to it.
        /// </summary>
        public void UpdateAttenuationLevel(int mode, ref String command)
        {
            command = DeviceState.GetInstance().GetLevelValue();
        }
        /// <summary>
        /// Ceiling division: 1600 over 256 is 6 remainder 64, so 7. An exact multiple gets no extra
        /// unit, and 0 gives 0.
        /// </summary>
        private static int RoundUp(int size, int modulo) { var i = size / modulo; if ((size % modulo) > 0) ++i; return i; }
        /// <summary>
        /// Builds the preset as header page, dump pages, control pages and settings pages.
        /// DspPresetDump must run first, because mDspDumpSize and both buffers come from it.
        /// DumpAmpSettings must finish before the header is built, because the header carries its
        /// count.
        /// </summary>
        public String SendDspPreset(int presetNumber, PresetSendType outputType)
        {
            string dumpString = string.Empty;
            string settingsString = string.Empty;
            var controlString = string.Empty;
 
            int i;
            int j;
            int address;

            DspPresetDump(presetNumber);
            var count = DumpAmpSettings(ref settingsString);

            var vNum = mDspDumpSize;

            // Each dump word becomes two text fields, address then data.
            for (i = 0; i < vNum; i++)
            {
                // An all-zero word is stored back as 32 before encoding, so it goes out as address
                // 0, data 32, and the buffer keeps that value afterwards.
                if (mDspDump[i] == 0)
                    mDspDump[i] = 32;//space

                // The low 32 bits are the data and the high 32 bits the address:
                // 0x0000001000000020 gives address 16, data 32. The cast to int turns data with
                // bit 31 set into a negative number.
                var data = (int)(mDspDump[i] & 0xFFFFFFFF);
                address = (int)((mDspDump[i] & unchecked((long)0xffffffff00000000)) >> 32);

                dumpString += ltoa(address);
                dumpString += ltoa(data);
            }
            // Counts 16 characters per entry, two 8-character fields. With 100 entries that is
            // 1600 characters, so 7 pages and 192 zeros of padding. An exact multiple of 256 gets
            // no padding here.
            var size = vNum * 2 * 8;
            var pages = RoundUp(size, PresetPageSizeBytes);
            if ((size % PresetPageSizeBytes) != 0) {
                for (i = 0; i < ((pages * PresetPageSizeBytes) - size); ++i)
                    dumpString += "0";
            }

            var controlLen = mDspControls.Length;

            for (i = 0; i < controlLen; ++i)
            {
                // Unused slots are null and skipped, so the control text is joined in slot order
                // without gaps.
                if (mDspControls[i] == null) continue;

                controlString += mDspControls[i];
            }

            var controlLength = controlString.Length;
            // Backspace characters pad the controls to a page boundary; a length already at a
            // multiple of 256 still gets a full page of them.
            var controlPadding = PresetPageSizeBytes - (controlLength % PresetPageSizeBytes);
            for (i = 0; i < controlPadding; ++i)
                controlString += '\b';//backspace

            // The header holds the dump entry count, the padded control length and the settings
            // count, each converted by hextoa from its decimal text, then the word "preset". The
            // header is then padded with '0' to one page.
            var varString = hextoa(vNum.ToString(), 4) + hextoa(controlString.Length.ToString(), 4) + hextoa(count.ToString(), 4) + "preset";
            var fillTemp = varString.Length;
            var init = PresetPageSizeBytes - fillTemp;
            for (j = 0; j < init; ++j)
                varString += "0";

            varString += dumpString;
            varString += controlString;
            varString += settingsString;

            return varString;
        }
    }
}
