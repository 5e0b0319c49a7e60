/*
 * Drives the program end to end through the shared AmplifierLink. Tests check what the program
 * writes with Expect, feed it device lines with Reply, and poll the views with WaitFor. They run
 * one at a time on a single connection and share the DspProcessor instance. Each test starts from
 * an emptied line queue.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AmpMonitor.Device;
using AmpMonitor.Device.Commands;
using AmpMonitor.Device.DspElements;
using AmpMonitor.Events;
using AmpMonitor.Infrastructure;
using AmpMonitor.Model;
using Xunit;
using MainModel = AmpMonitor.Features.Main.Model;
using SystemModel = AmpMonitor.Features.SystemPage.Model;
using CobraNetModel = AmpMonitor.Features.CobraNetPage.Model;

namespace AmpMonitor.Tests
{
    [Collection("amplifier")]
    public class DeviceLinkTests
    {
        private readonly AmplifierLink mAmp;

        public DeviceLinkTests(AmplifierLink amp)
        {
            mAmp = amp;
            // Drops lines left by earlier tests, so Expect sees only what this test causes.
            amp.Clear();
        }

        [Fact]
        public void ConnectedLinkCarriesTheStatusPoll()
        {
            Assert.True(IoC.Resolve<IConnectionManager>().IsConnected);

            CommandBus.Execute(new AuxCommand(4));

            // Expect skips lines with other prefixes and returns the first one that starts with
            // 900.
            Assert.Equal("9004", mAmp.Expect("900"));
        }

        [Fact]
        public void StatusPollRunsOnlyWhileExecuting()
        {
            var polls = 0;
            // Initial wait and period are both 10 ms, but the poller starts in Skip, so it loops
            // without calling the action.
            var poller = new ActionPoller(() => Interlocked.Increment(ref polls), 10);
            Thread.Sleep(50);
            Assert.Equal(0, polls);

            poller.SetStateToExecute();
            AmplifierLink.WaitFor(() => polls > 2);
            poller.SetStateToClose();
            var closedAt = polls;
            Thread.Sleep(50);

            // A cycle that read Execute just before Close can still finish its call, so one extra
            // count is allowed.
            Assert.InRange(polls, closedAt, closedAt + 1);
        }

        [Fact]
        public void RefusedConnectLeavesTheLinkDown()
        {
            // Binds a free port and then stops listening, so the connect to that port is expected
            // to be refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var manager = new ConnectionManager();

            manager.ConnectToDevice("127.0.0.1", port);

            Assert.False(manager.IsConnected);
        }

        [Fact]
        public void DisconnectSendsTheCloseCommandAndReconnects()
        {
            CommandBus.ClearConnection();

            Assert.Equal("7", mAmp.Expect("7"));
            Assert.False(IoC.Resolve<IConnectionManager>().IsConnected);
            // Reconnects the shared link so that the tests run after this one still have a live
            // connection.
            mAmp.Connect();
            Assert.True(IoC.Resolve<IConnectionManager>().IsConnected);
        }

        [Fact]
        public void StatusLineReachesTheStatusViews()
        {
            // With the mask nibble F, the model's four status views all take part.
            var model = new MainModel(4);

            // Four modules; 4.7 V, 14.1 V, option 1 Vcc 27.05, 35 degrees; over-voltage; not in
            // standby; module 1 at 40 degrees with DC fault 1, bridged and mute 2; module 2 with a
            // short on channel 2.
            mAmp.Reply("8 2F4646461000D221231042238000230000230000");

            // WaitFor polls every 10 ms, up to 200 times, and then asserts once more.
            AmplifierLink.WaitFor(() => model.ModuleStatus[1].ShortCircuit2.Value == TriStateEnum.Green);
            Assert.Equal(TriStateEnum.Green, model.ModuleStatus[0].Mute2.Value);
            Assert.Equal(TriStateEnum.Red, model.FaultStatus.OverVoltage.Value);
            Assert.Equal(TriStateEnum.Off, model.FaultStatus.OverCurrent.Value);
            Assert.Equal(TriStateEnum.Off, model.FaultStatus.Standby.Value);
            var signals = model.ModuleSignals[0];
            // The voltages appear as rounded whole numbers: 4.7 shows as 5, 14.1 as 14, and 27.05
            // as 27.
            Assert.Equal(new[] { "35", "5", "14", "27" }, new[] { signals.PowerSupplyData.Temp.Value, signals.PowerSupplyData.V5.Value, signals.PowerSupplyData.V15.Value, signals.PowerSupplyData.Vcc.Value });
            Assert.Equal("40", signals.TemperatureData.Module1.Value);
            var status = model.ModuleStatus[0];
            Assert.Equal(TriStateEnum.Green, status.DcFault1.Value);
            Assert.Equal(TriStateEnum.Off, status.DcFault2.Value);
            Assert.Equal(TriStateEnum.Green, status.BridgeMode.Value);
            Assert.Equal(TriStateEnum.Off, model.ModuleStatus[1].DcFault1.Value);
            Assert.Equal(TriStateEnum.Off, model.ModuleStatus[1].ShortCircuit1.Value);
        }

        [Fact]
        public void SignalLineReachesItsModule()
        {
            var view = new Features.Main.ModuleSignalDataView(Module.Module2);
            // Swapped data: mask F0, module 1 zero, module 2 pre 0xCF (0 dB), post 0x80, current
            // 0x10, voltage 0x20, then channel 2 pre 0x00 (-51.75 dB).
            var swapped = "F0" + new string('0', 16) + "CF801020" + "00000000" + new string('0', 32);
            var data = new Features.Main.ModuleSignalDataView(Module.Module1);

            // 42 is hex for the 66 characters that follow: 2 for the mask, 16 for module 1, and 48
            // more.
            mAmp.Reply("8 142" + Swap(swapped));

            // The pairs 0xCF = 0 dB and 0x00 = -51.75 dB fit (level - 207) * 0.25 dB per step.
            AmplifierLink.WaitFor(() => view.Input2PreSignal.Value == -51.75);
            Assert.Equal(0.0, view.Input1PreSignal.Value, 6);
            // The current and voltage bytes 0x10 and 0x20 reach the view unscaled, as 16 and 32.
            Assert.Equal(16, view.Output1Current.Value);
            Assert.Equal(32, view.Output1Voltage.Value);
            // Module 1's slot holds zeros, so its view must not pick up module 2's values.
            Assert.Equal(0, data.Output1Voltage.Value);
        }

        [Fact]
        public void AttenuationLineSetsLevelsAndALevelEditIsSent()
        {
            var module1 = new Features.Main.ModuleSignalDataView(Module.Module1);
            var module4 = new Features.Main.ModuleSignalDataView(Module.Module4);

            // Channel 1 at level 207 (0 dB), channel 2 at 0, the rest at 0xCF.
            mAmp.Reply("8 30F" + Swap("CF00CFCFCFCFCFCF"));

            AmplifierLink.WaitFor(() => module4.Level2.Value == 0.0);
            Assert.Equal(0.0, module1.Level1.Value, 6);
            Assert.Equal(-51.75, module1.Level2.Value, 6);

            // 6 dB is (231 - 207) * 0.25, and 231 is 0xE7.
            module4.Level1.Value = 6;

            // 6 dB is level 231 (0xE7), sent nibble-swapped in module 4's first slot.
            var line = mAmp.Expect("2 1 80 018 0F");
            // The prefix is 13 characters, followed by two hex characters per channel. Module 4's
            // first channel is the seventh, at 13 + 12, and 0xE7 goes out swapped as 7E.
            Assert.Equal("7E", line.Substring(13 + 12, 2));
            // Channel 1 goes out as its last received 0xCF, swapped to FC, so every level is
            // resent with each edit.
            Assert.Equal("FC", line.Substring(13, 2));
        }

        [Fact]
        public void SystemPageReadsAndSetsTheDeviceSettings()
        {
            // The constructor reads all three sections at once, so these lines arrive without
            // further calls.
            var model = new SystemModel();
            Assert.Equal("10rs485Bridge", mAmp.Expect("10rs485"));
            Assert.Equal("9001", mAmp.Expect("900"));

            mAmp.Reply(AmplifierLink.HmiReply("rs485Bridge", "2"));
            mAmp.Reply(AmplifierLink.HmiReply("rs485Master", "0"));
            mAmp.Reply(AmplifierLink.HmiReply("serialTxMAC", "1:2:a:3b:4:5"));
            mAmp.Reply(AmplifierLink.HmiReply("ifPhysAddress", "00:aa:bb:cc:dd:ee"));
            mAmp.Reply("9001127.0.0.5");

            AmplifierLink.WaitFor(() => model.EthernetData.IpAddress.Value == "127.0.0.5");
            Assert.Equal(1, model.Rs485Data.BridgeStatus.Value);
            Assert.Equal(1, DspProcessor.GetInstance().Rs485Bridge);
            Assert.Equal(0, DspProcessor.GetInstance().Rs485Master);
            // The MAC is shown with two uppercase hex digits per part.
            Assert.Equal("01:02:0A:3B:04:05", model.Rs485Data.MacAddress.Value);
            Assert.Equal("00:AA:BB:CC:DD:EE", model.CobraNetData.MacAddress.Value);

            model.Rs485Data.Address.Value = "12";
            model.Rs485Data.UpdateAddress();
            Assert.Equal("11rs485Address 12", mAmp.Expect("11rs485Address"));
            Assert.Equal("12", DspProcessor.GetInstance().Rs485Address);

            model.Rs485Data.PortMode.Value = 1;
            model.Rs485Data.UpdatePortMode();
            Assert.Equal("11rs485Master 1", mAmp.Expect("11rs485Master"));
            Assert.Equal(1, DspProcessor.GetInstance().Rs485Master);

            model.Rs485Data.MacAddress.Value = "01:23:45:67:89:AB";
            model.Rs485Data.UpdateMacAddress();
            // Each two-byte group is swapped (0123 becomes 2301) and the result padded with zeros
            // to 24 characters. The matching serialRxMAC set follows.
            Assert.Equal("11serialTxMAC 23016745AB89000000000000", mAmp.Expect("11serialTxMAC"));
            mAmp.Expect("11serialRxMAC");

            model.Rs485Data.MacAddress.Value = "0123456789AB";
            model.Rs485Data.UpdateMacAddress();
            // A MAC without colons is not set. The next line starting with 1 is a fresh read of
            // serialTxMAC.
            Assert.Equal("10serialTxMAC", mAmp.Expect("1"));

            model.EthernetData.IpAddress.Value = "127.0.0.300";
            model.EthernetData.UpdateIpAddress();
            // An octet above 255 is not sent. The program re-reads the address (9001) and the MAC
            // (9002) instead.
            Assert.Equal("9001", mAmp.Expect("900"));
            Assert.Equal("9002", mAmp.Expect("900"));

            model.EthernetData.IpAddress.Value = "127.0.0.9";
            model.EthernetData.UpdateIpAddress();
            // A valid address follows 9003 with its octets separated by spaces.
            Assert.Equal("9003127 0 0 9", mAmp.Expect("900"));

            model.CobraNetData.IpAddress.Value = "127.0.0.9";
            model.CobraNetData.UpdateIpAddress();
            // The octets are packed low byte first: 9 * 16777216 + 127 = 150995071.
            Assert.Equal("11ipMonStaticIP 150995071", mAmp.Expect("11ipMon"));
        }

        [Fact]
        public void AudioNetworkPageFollowsTheDevice()
        {
            var model = new CobraNetModel(4, 8);
            // Creating the model writes "63" straight away.
            Assert.Equal("63", mAmp.Expect("6"));
            var status = model.CobraNetStatusData;

            mAmp.Reply(AmplifierLink.HmiReply("errorCount", "17"));
            mAmp.Reply(AmplifierLink.HmiReply("conductorPriority", "3"));
            mAmp.Reply(AmplifierLink.HmiReply("modeRateControl", "1537"));
            mAmp.Reply(AmplifierLink.HmiReply("txReceivers", "2", "2"));
            mAmp.Reply(AmplifierLink.HmiReply("rxStatus", "0", "5"));
            mAmp.Reply(AmplifierLink.HmiReply("errorCount", "20"));

            // The count is shown as the change since the first reading: 20 - 17 = 3.
            AmplifierLink.WaitFor(() => status.ErrorCount.Value == 3);
            Assert.Equal(3, status.ConductorPriority.Value);
            Assert.Equal(3, DspProcessor.GetInstance().ConductorPriorityValue);
            Assert.Equal(1, model.SampleRate.Value);
            Assert.Equal(1, model.Latency.Value);
            // 1537 is 0x601, and the view shows both sample rate 1 and latency 1.
            Assert.Equal(1537, DspProcessor.GetInstance().ModeRateControlValue);
            Assert.Equal(TriStateEnum.Green, model.TransmitterData[2].Active.Value);
            Assert.Equal(TriStateEnum.Off, model.TransmitterData[1].Active.Value);
            // Only the transmitter named by the reply's argument, 2, turns green. Receiver 5 stays
            // off because its status data is 0.
            Assert.Equal(TriStateEnum.Off, model.ReceiverData[5].Active.Value);

            // The link lamps are recomputed only by this call.
            model.GetUpdatedValues();
            Assert.Equal(TriStateEnum.Green, model.TxLink.Value);
            Assert.Equal(TriStateEnum.Off, model.RxLink.Value);

            status.ClearErrorCount();
            mAmp.Reply(AmplifierLink.HmiReply("errorCount", "25"));
            mAmp.Reply(AmplifierLink.HmiReply("errorCount", "26"));
            // After clearing, the next reading, 25, becomes the new base, so 26 shows as 1.
            AmplifierLink.WaitFor(() => status.ErrorCount.Value == 1);

            mAmp.Clear();
            model.Latency.Value = 2;
            // Latency 2 sends 0x701, which differs from 0x601 only in the high byte.
            Assert.Equal("11modeRateControl 1793", mAmp.Expect("11modeRate"));
            // The transmitters' latency follows the model's value.
            Assert.Equal(2, model.TransmitterData[3].Latency);

            status.ConductorPriority.Value = 5;
            Assert.Equal("11conductorPriority 5", mAmp.Expect("11conductor"));

            new CobraNetModel(2, 8).SampleRate.Value = 1;
            // A model built with 2 sends 0x501 for sample rate 1.
            Assert.Equal("11modeRateControl 1281", mAmp.Expect("11modeRate"));
        }

        /// <summary>
        /// Swaps each adjacent pair ("ABCD" becomes "BADC"), which is the form the program's
        /// parsers undo.
        /// </summary>
        private static string Swap(string s)
        {
            var chars = s.ToCharArray();
            for (var i = 0; i + 1 < chars.Length; i += 2)
            {
                var c = chars[i];
                chars[i] = chars[i + 1];
                chars[i + 1] = c;
            }
            return new string(chars);
        }
    }
}
