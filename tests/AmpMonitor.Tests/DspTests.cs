/*
 * Checks that edits made through the feature models reach the amplifier as "11controlRWValue
 * <offset> <value>" lines with fixed-point values, and that replies from the amplifier update
 * meters and stored DSP values. It also checks that a preset dump restores what it carries, and
 * that the Cruncher conversions invert each other. Every test shares the AmplifierLink passed to
 * the constructor and the object returned by DspProcessor.GetInstance, so values written in one
 * test stay visible to the next.
 */
using System;
using System.Globalization;
using System.Linq;
using AmpMonitor.Device;
using AmpMonitor.Device.DspElements;
using Xunit;
using ChannelModel = AmpMonitor.Features.DspChannel.Model;
using OverviewModel = AmpMonitor.Features.MainDspPage.Model;
using PresetModel = AmpMonitor.Features.Preset.Model;
using RouterModel = AmpMonitor.Features.MatrixRouter.Model;
using TestToneModel = AmpMonitor.Features.TestTone.Model;

namespace AmpMonitor.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, which these tests need because
    /// they all mutate the same DSP state and the one link.
    /// </summary>
    [Collection("amplifier")]
    public class DspTests
    {
        private readonly AmplifierLink mAmp;
        private readonly DspProcessor mDsp = DspProcessor.GetInstance();

        public DspTests(AmplifierLink amp)
        {
            mAmp = amp;
            // xUnit builds a new instance for each test, so each test starts with a cleared link
            // and cannot match lines sent by an earlier test.
            amp.Clear();
        }

        /// <summary>
        /// Expect returns the sent line matched by the prefix. The trailing space stops offset 12
        /// from matching a line for offset 123.
        /// </summary>
        private void ExpectSet(Development.dsp_var variable, int value)
        {
            Assert.Equal(string.Format("11controlRWValue {0} {1}", variable.offset, value), mAmp.Expect("11controlRWValue " + variable.offset + " "));
        }

        [Fact]
        public void ChannelPageEditsReachTheDevice()
        {
            // Channel numbers here start at 1 while the DSP arrays start at 0, so channel 2 maps
            // to index 1 and channel 6 to index 5.
            var model = new ChannelModel(2);

            model.Ducker.Threshold.Value = -10;
            // Whole decibels are shifted left 23 bits, so -10 dB is sent as -83886080.
            ExpectSet(mDsp.Ducker[1].threshold, -10 << 23);

            model.Compressor.Ratio.Value = 4;
            // A ratio of 4 is expected as -0.75 scaled by 2^31, which is -1610612736.
            ExpectSet(mDsp.Compressor[1].dsp_ratio, (int)(-0.75 * (1L << 31)));

            model.ZoneMixer.Channel2_Solo.Value = true;
            // Soloing channel 2 zeroes the input 1 send first and then sets the input 2 send to 1
            // << 29, the unity value of these sends.
            ExpectSet(mDsp.Mixer[1].input_1_output_1_send, 0);
            ExpectSet(mDsp.Mixer[1].input_2_output_1_send, 1 << 29);

            model.ZoneMixer.Channel2_Gain.Value = -6;
            // -6 dB is 10^(-6/20), about 0.501, times 2^29, which is about 269 million.
            ExpectSet(mDsp.Mixer[1].input_2_output_1_send, (int)(Math.Pow(10, -0.3) * (1 << 29)));

            model.Band3.Gain.Value = 6;
            // A band gain change first rewrites that band's a and b coefficients. Their values are
            // consumed unchecked so that the g write can be matched.
            mAmp.Expect("11controlRWValue " + mDsp.Peq[1].eq[2].a.offset + " ");
            mAmp.Expect("11controlRWValue " + mDsp.Peq[1].eq[2].b.offset + " ");
            ExpectSet(mDsp.Peq[1].eq[2].g, (int)(Math.Pow(10, 0.3) * (1 << 29)));

            model.HighPass.Bypass.Value = true;
            // Bypassing the high-pass rewrites its k coefficient and records the bypass flag in
            // eByp[0].
            mAmp.Expect("11controlRWValue " + mDsp.Peq[1].highPass.k.offset + " ");
            Assert.True(mDsp.Peq[1].eByp[0]);

            model.LowPass.Frequency.Value = 8000;
            // The low-pass frequency is kept in slot 9 of eFreq.
            mAmp.Expect("11controlRWValue " + mDsp.Peq[1].lowPass.k.offset + " ");
            Assert.Equal(8000, mDsp.Peq[1].eFreq[9]);
        }

        [Fact]
        public void ChannelAndOverviewMetersFollowTheReplies()
        {
            var channel = new ChannelModel(6);
            var overview = new OverviewModel();
            var ducker = mDsp.Ducker[5];

            ducker.ReadInputMeter();
            // ReadInputMeter sends a read request that carries only the meter's offset.
            Assert.Equal("10controlROValue " + ducker.meter_input.offset, mAmp.Expect("10controlROValue"));

            // 0 dB uncrunched plus the 13.5 meter offset is Red; -30 dB gives -16.5, Green.
            mAmp.Reply(AmplifierLink.HmiReply("controlROValue", (1 << 29).ToString(), ducker.meter_input.offset.ToString()));
            mAmp.Reply(AmplifierLink.HmiReply("controlROValue", ((int)(Math.Pow(10, -1.5) * (1 << 29))).ToString(), ducker.meter_key.offset.ToString()));
            // A region value of 1 shows as Knee Green and Above Off.
            mAmp.Reply(AmplifierLink.HmiReply("controlROValue", "1", mDsp.Compressor[5].region.offset.ToString()));
            // This reply targets channel 3's compressor output meter and drives overview.Meter3.
            // Meter2 gets no reply and stays 0.
            mAmp.Reply(AmplifierLink.HmiReply("controlROValue", ((int)(Math.Pow(10, -0.3) * (1 << 29))).ToString(), mDsp.Compressor[2].output_meter.offset.ToString()));

            // Waits for the last reply to be applied. The assertions below assume the earlier
            // replies are handled by then.
            AmplifierLink.WaitFor(() => overview.Meter3.Value == -6.0);
            Assert.Equal(Model.TriStateEnum.Red, channel.Ducker.InputMeter.Value);
            Assert.Equal(Model.TriStateEnum.Green, channel.Ducker.KeyMeter.Value);
            Assert.Equal(Model.TriStateEnum.Green, channel.Compressor.Knee.Value);
            Assert.Equal(Model.TriStateEnum.Off, channel.Compressor.Above.Value);
            Assert.Equal(0, overview.Meter2.Value);
        }

        [Fact]
        public void TestToneAndRouterEditsReachTheDevice()
        {
            var tone = new TestToneModel();

            tone.Frequency.Value = 3000;
            // 3000 Hz is expected as 0.125 scaled by 2^31, which is 268435456.
            ExpectSet(mDsp.SineGen.gen.omega, (int)(0.125 * (1L << 31)));
            tone.Gain.Value = 20;
            ExpectSet(mDsp.SineGen.gen.gain, -(1 << 27));

            new RouterModel().SetOutput(3, 5);
            ExpectSet(mDsp.MatrixRouter.OutputSelect[2], 5);
            // A fresh RouterModel reads back 5, so the selection is held in the DSP state and not
            // in the model instance.
            Assert.Equal(5, new RouterModel().GetOutputValue(3));
            // Each of the 24 router meter inputs has its own offset.
            Assert.Equal(24, mDsp.MatrixRouter.MeterInput.Select(m => m.offset).Distinct().Count());
        }

        [Fact]
        public void StoredPresetRestoresTheDspValuesItCarries()
        {
            new PresetModel();
            // These non-default values are what the preset must carry and restore.
            mDsp.Compressor[6].eThreshold = -12;
            mDsp.Ducker[6].eHoldTime = 250;
            mDsp.Mixer[6].soloB = true;
            mDsp.Mixer[6].posMix = -80;
            mDsp.Peq[6].eGain[4] = 3.5;
            mDsp.Peq[6].eByp[1] = true;
            mDsp.MatrixRouter.OutputSelect[5].val = 7;
            mDsp.SineGen.Freq = 440;

            // The device reads and writes numbers with a decimal point whatever the user's locale.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            var preset = mDsp.SendDspPreset(0, PresetSendType.SendToSocket);

            // The header has a 4-digit dump entry count, then a 4-digit control length, with
            // "preset" at position 12.
            Assert.Equal("preset", preset.Substring(12, 6));
            var dumpEntries = int.Parse(preset.Substring(0, 4));
            var controlLength = int.Parse(preset.Substring(4, 4));
            // Controls start after a 256-character header plus 16 characters per dump entry,
            // rounded up to a multiple of 256. For example, 20 entries give 320, rounded up to
            // 512, so controls start at 768.
            var controlStart = 256 + (dumpEntries * 16 + 255) / 256 * 256;
            var controls = preset.Substring(controlStart, controlLength);
            // The gain of 3.5 must appear with a decimal point even under de-DE.
            Assert.Contains("\tGAI43.5\t", controls);

            // Every value is reset so that the restore below can be observed.
            mDsp.Compressor[6].eThreshold = 0;
            mDsp.Ducker[6].eHoldTime = 100;
            mDsp.Mixer[6].soloB = false;
            mDsp.Mixer[6].posMix = -88;
            mDsp.Peq[6].eGain[4] = 0;
            mDsp.Peq[6].eByp[1] = false;
            mDsp.MatrixRouter.OutputSelect[5].val = 1;
            mDsp.SineGen.Freq = 1000;

            // The control section is fed back as a reply prefixed with "4  ".
            mAmp.Reply("4  " + controls);

            AmplifierLink.WaitFor(() => mDsp.SineGen.Freq == 440);
            // Clears the process-wide default culture so that later tests are not affected.
            CultureInfo.DefaultThreadCurrentCulture = null;
            Assert.Equal(-12, mDsp.Compressor[6].eThreshold);
            Assert.Equal(250, mDsp.Ducker[6].eHoldTime);
            Assert.True(mDsp.Mixer[6].soloB);
            Assert.Equal(-80, mDsp.Mixer[6].posMix);
            Assert.Equal(3.5, mDsp.Peq[6].eGain[4]);
            Assert.True(mDsp.Peq[6].eByp[1]);
            Assert.Equal(7, mDsp.MatrixRouter.OutputSelect[5].val);
        }

        [Fact]
        public void PresetCarriesTheAmplifierSettings()
        {
            mDsp.Rs485Bridge = (int)Rs485Devices.Stress;
            mDsp.Rs485Address = "33";
            mDsp.Rs485Master = 1;

            var preset = mDsp.SendDspPreset(0, PresetSendType.SendToSocket);

            Assert.Contains("modeRateControl ", preset);
            // After trailing '0' padding is trimmed, the preset ends with bridge 2, address 33 and
            // master 1.
            Assert.EndsWith("\t2\t33\t1", preset.TrimEnd('0'));
        }

        [Fact]
        public void ConversionsRoundTrip()
        {
            var c = Cruncher.GetInstance();

            Assert.Equal(-6.0, c.UncrunchGain(c.CruncherGain(-6)));
            Assert.Equal(440, c.UncrunchSineWaveGenerator(c.SINEWAVE_FREQ, c.CruncherSineWaveGenerator(c.SINEWAVE_FREQ, 440)));
            Assert.Equal(-10, c.UncrunchSineWaveGenerator(c.SINEWAVE_GAIN, c.CruncherSineWaveGenerator(c.SINEWAVE_GAIN, -10)));
            Assert.Equal(25, c.UncrunchDucker(c.DUCKER_ATTACK, c.CruncherDucker(c.DUCKER_ATTACK, 25)));
            Assert.Equal(-9, c.UncrunchDucker(c.DUCKER_THRESHOLD, c.CruncherDucker(c.DUCKER_THRESHOLD, -9)));
            Assert.Equal(4.5, c.UncrunchParaEq(2, 0, 0, c.CruncherParaEq(CruncherParameters.Gain, 1, 1000, 4.5)));

            var agc = c.UncrunchGainAutomatic(c.CrunchGainAutomatic(new UncrunchedAgc { SideThreshold = 0, TargetLevel = -20, RecoveryTime = 2, MaxGain = 12, ResponseTime = 1 }));
            // Fixed-point conversion loses precision, so values are compared after rounding.
            Assert.Equal(new[] { 0.0, -20, 2, 12, 1 }, new[] { agc.SideThreshold, agc.TargetLevel, agc.RecoveryTime, agc.MaxGain, agc.ResponseTime }.Select(v => Math.Round(v, 1)));

            var leveler = c.UncrunchGAPAmbientSenseLeveler(c.CrunchGAPAmbientSenseLeveler(new UncrunchedGAPAmbientSenseLeveler { GAPThreshold = 40, SenseDelayTime = 2, Ratio = 0.5, MaxGain = 6, MinGain = 9, ResponseTime = 4 }));
            // The MinGain of 9 is expected back as 6, equal to MaxGain.
            Assert.Equal(new[] { 40.0, 2, 0.5, 6, 6, 4 }, new[] { leveler.GAPThreshold, leveler.SenseDelayTime, leveler.Ratio, leveler.MaxGain, leveler.MinGain, leveler.ResponseTime }.Select(v => Math.Round(v, 2)));

            var mal = c.UncrunchMixerAutoLinker(c.CrunchMixerAutoLinker(new UncrunchedMal { MicThreshold = -30, GateDepth = -20, GateHoldTime = 0.5, NomAttenuationStep = 3, NomResponseTime = 0.2, BackgroundIntGain = 6 }));
            Assert.Equal(new[] { -30.0, -20, 0.5, 3, 0.2, 6 }, new[] { mal.MicThreshold, mal.GateDepth, mal.GateHoldTime, mal.NomAttenuationStep, mal.NomResponseTime, mal.BackgroundIntGain }.Select(v => Math.Round(v, 2)));
            var nom = c.CrunchMixerAutoLinker(new UncrunchedMal { BackgroundIntGain = 6 });
            nom.NomGainIndDSP = 1 << 22;
            // 1 << 22 is half of 1 << 23, and 20·log10(0.5) is -6.02 dB.
            Assert.Equal(-6.02, Math.Round(c.UncrunchMixerAutoLinker(nom).MicGain, 2));

            var fir = new UncrunchedFir();
            fir.Taps[3] = -0.25;
            Assert.Equal(-0.25, c.UncrunchFirFilter(c.CrunchFirFilter(fir)).Taps[3]);

            var rms = c.CrunchRMS(new UncrunchedRMS { RMSResponseTime = 0.3, PeakDecayTime = 1, PeakHoldTime = 2 });
            // Adding one entry each to MS and MSHold gives exactly one RMS and one RMSHold entry
            // back.
            rms.MS.Add(-100);
            rms.MSHold.Add(-100);
            var meters = c.UncrunchRMS(rms);
            Assert.Equal(new[] { 0.3, 2 }, new[] { meters.RMSResponseTime, meters.PeakHoldTime }.Select(v => Math.Round(v, 6)));
            Assert.Single(meters.RMS);
            Assert.Single(meters.RMSHold);
        }
    }
}
