/*
 * Backs the CobraNet page: it keeps one view row per transmitter and receiver, shows link, bridge,
 * sample rate and latency state, and talks to the device through CommandBus. Replies arrive as
 * HmiMessage on the device message bus and are routed by Handle according to their command echo. A
 * modeRateControl reply is decoded into sample rate and latency indexes. A change to either index
 * goes the other way, through the ModeRateControls table, to a new modeRateControl command.
 * GetUpdatedValues is the polling entry that requests fresh status and then recomputes the link
 * lamps.
 */
using System;
using System.Reactive.Linq;
using System.Collections.ObjectModel;
using System.Linq;
using AmpMonitor.Device.Commands;
using AmpMonitor.Device.DspElements;
using AmpMonitor.Events;
using AmpMonitor.Infrastructure;
using AmpMonitor.Model;

namespace AmpMonitor.Features.CobraNetPage
{
    public class Model
    {
        private readonly int totalReceivers;

        private readonly int totalTransmitters;

        /// <summary>
        /// Indexed as [sample rate, latency]: row 0 holds the codes decoded as the 48K rate and row
        /// 1 the 24K ones, with columns for latency 0, 1 and 2; for example [1, 2] gives 1793.
        /// UpdateSampleRate and UpdateLatency decode the same six codes in reverse.
        /// </summary>
        private readonly int[,] ModeRateControls =
        {
            {
                1024, 1280, 1536
            },
            {
                1281, 1537, 1793
            }
        };

        public Model(int transmitterCount, int receiverCount)
        {
            totalTransmitters = transmitterCount;
            totalReceivers = receiverCount;

            CobraNetStatusData = new CobraNetStatusDataView();

            TransmitterData = new ObservableCollection<TransmitterDataView>();
            ReceiverData = new ObservableCollection<ReceiverDataView>();

            // Both are handed SetModeRateControl as their callback, so a change to either index
            // sends the combined mode rate code.
            Latency = new ViewProperty<int>(SetModeRateControl);
            SampleRate = new ViewProperty<int>(SetModeRateControl);

            TxLink = new ViewProperty<TriStateEnum>();
            RxLink = new ViewProperty<TriStateEnum>();

            Local = new ViewProperty<TriStateEnum>();
            Bridged = new ViewProperty<TriStateEnum>();

            // The row counts built here are the bounds that UpdateTransmitterSampleRateInformation
            // and SetModeRateControl loop over.
            for (var tCounter = 0; tCounter < transmitterCount; tCounter++)
            {
                TransmitterData.Add(new TransmitterDataView(tCounter));
            }

            for (var rCounter = 0; rCounter < receiverCount; rCounter++)
            {
                ReceiverData.Add(new ReceiverDataView(rCounter));
            }

            // Handle runs for every HmiMessage published after this point; the subscription is in
            // place before the setup command below is sent.
            DeviceMessageBus.AsObservable<HmiMessage>().Do(i => Handle(i)).Subscribe();

            CommandBus.Execute(new CobraNetSetupCommand(3));
        }

        public virtual ViewProperty<int> Latency { get; private set; }
        public virtual ViewProperty<int> SampleRate { get; private set; }

        public virtual ObservableCollection<TransmitterDataView> TransmitterData { get; private set; }

        public virtual ObservableCollection<ReceiverDataView> ReceiverData { get; private set; }

        public virtual CobraNetStatusDataView CobraNetStatusData { get; private set; }

        public virtual ViewProperty<TriStateEnum> TxLink { get; private set; }
        public virtual ViewProperty<TriStateEnum> RxLink { get; private set; }

        public virtual ViewProperty<TriStateEnum> Local { get; private set; }
        public virtual ViewProperty<TriStateEnum> Bridged { get; private set; }

        /// <summary>
        /// Only modeRateControl and rs485Bridge echoes are acted on; any other echo is ignored.
        /// </summary>
        private void Handle(HmiMessage info)
        {
            int dataInt;

            switch (info.CommandEcho)
            {
                case "modeRateControl":
                    // Sample rate is decoded before latency, and the raw code is also stored on
                    // the DspProcessor instance.
                    dataInt = ConvertToInt(info.Data);
                    UpdateSampleRate(dataInt);
                    UpdateLatency(dataInt);
                    SetModeRate(dataInt);
                    break;
                case "rs485Bridge":
                    dataInt = ConvertToInt(info.Data);
                    UpdateBridgeState(dataInt);
                    break;
            }
        }

        /// <summary>
        /// Parses decimal text; non-numeric data makes Convert.ToInt32 throw a FormatException, and
        /// null yields 0.
        /// </summary>
        private int ConvertToInt(string value)
        {
            return Convert.ToInt32(value);
        }

        private void UpdateBridgeState(int value)
        {
            // 0 lights Local, 2 lights Bridged, and any other value turns both off.
            if (value == 0)
            {
                SetBridgeStateToLocal();
            }
            else if (value == 2)
            {
                SetBridgeStateToBridged();
            }
            else
            {
                SetBridgeStateToOff();
            }
        }

        private void SetBridgeStateToLocal()
        {
            Bridged.UpdateValue = TriStateEnum.Off;
            Local.UpdateValue = TriStateEnum.Green;
        }

        private void SetBridgeStateToBridged()
        {
            Bridged.UpdateValue = TriStateEnum.Green;
            Local.UpdateValue = TriStateEnum.Off;
        }

        private void SetBridgeStateToOff()
        {
            Bridged.UpdateValue = TriStateEnum.Off;
            Local.UpdateValue = TriStateEnum.Off;
        }

        /// <summary>
        /// 1024, 1280 and 1536 map to index 0, and 1281, 1537 and 1793 to index 1; an unknown code
        /// falls back to 0, so 1281 gives 1 while 999 gives 0.
        /// </summary>
        private void UpdateSampleRate(int value)
        {
            int rate = 0;

            switch (value)
            {
                //48K
                case 1024:
                case 1280:
                case 1536:
                    rate = 0;
                    break;
                    //24K
                case 1281:
                case 1537:
                case 1793:
                    rate = 1;
                    break;
                default:
                    rate = 0;
                    break;
            }
            SampleRate.UpdateValue = rate;
            // Runs before UpdateLatency in Handle, so transmitters briefly get the new rate with
            // the old latency until the latency pass repeats the copy.
            UpdateTransmitterSampleRateInformation();
        }

        /// <summary>
        /// This is the column of the same table: 1024 and 1281 give 0, 1280 and 1537 give 1, 1536
        /// and 1793 give 2, and anything else gives 0.
        /// </summary>
        private void UpdateLatency(int value)
        {
            int latency = 0;

            switch (value)
            {
                case 1024:
                case 1281:
                    latency = 0;
                    break;
                case 1280:
                case 1537:
                    latency = 1;
                    break;
                case 1536:
                case 1793:
                    latency = 2;
                    break;
                default:
                    latency = 0;
                    break;
            }
            Latency.UpdateValue = latency;
            UpdateTransmitterSampleRateInformation();
        }

        /// <summary>
        /// Copies the page-wide rate and latency into each transmitter row; relies on
        /// TransmitterData holding totalTransmitters rows, as the constructor builds.
        /// </summary>
        private void UpdateTransmitterSampleRateInformation()
        {
            for (int i = 0; i < totalTransmitters; i++)
            {
                TransmitterData[i].SampleRate = SampleRate.Value;
                TransmitterData[i].Latency = Latency.Value;
            }
        }

        private void SetModeRate(int value)
        {
            DspProcessor.GetInstance().ModeRateControlValue = value;
        }

        /// <summary>
        /// Looks the code up from the current indexes, which must be 0 or 1 for rate and 0 to 2 for
        /// latency, or the array lookup throws IndexOutOfRangeException. With rate 0 and latency 1
        /// the code is 1280 and the command text is "modeRateControl 1280".
        /// </summary>
        private void SetModeRateControl()
        {
            var value = ModeRateControls[SampleRate.Value, Latency.Value];

            SetModeRate(value);

            foreach (var i in Enumerable.Range(0, totalTransmitters))
            {
                // Each transmitter row also receives the pair to set its own sub format.
                TransmitterData[i].SetSubFormat(SampleRate.Value, Latency.Value);
            }

            const string command = "modeRateControl";
            string commandToSend = string.Format("{0} {1}", command, value);

            CommandBus.Execute(new SimpleHmiSetCommand(commandToSend));
        }

        /// <summary>
        /// Queries receiver status for indexes 0 to 7 and transmitter receivers for 0 to 3, fixed
        /// counts independent of the constructor's. It then asks for the bridge state, the errors
        /// and a CobraNetSetupCommand with 0.
        /// </summary>
        public void GetUpdatedValues()
        {
            foreach (var index in Enumerable.Range(0, 8))
            {
                string command = string.Format("rxStatus {0}", index);
                CommandBus.Execute(new SimpleHmiGetCommand(command));
            }

            foreach (var index in Enumerable.Range(0, 4))
            {
                string command = string.Format("txReceivers {0}", index);
                CommandBus.Execute(new SimpleHmiGetCommand(command));
            }

            CommandBus.Execute(new Rs485BridgeCommand());
            CobraNetStatusData.GetErrors();
            CommandBus.Execute(new CobraNetSetupCommand(0));

            // Link lamps are computed from the Active values the rows hold at the moment of this
            // call.
            UpdateTxLink();
            UpdateRxLink();
        }

        /// <summary>
        /// TxLink goes Green when at least one transmitter row's Active is Green, and Off
        /// otherwise; an empty collection gives Off.
        /// </summary>
        private void UpdateTxLink()
        {
            const TriStateEnum connectionState = TriStateEnum.Green;
            bool connectionCheck =
                TransmitterData.Where(f => f.Active.Value == connectionState).ToList().Count > 0;

            SetLinkState(TxLink, connectionCheck);
        }

        private void UpdateRxLink()
        {
            const TriStateEnum connectionState = TriStateEnum.Green;
            bool connectionCheck = ReceiverData.Where(f => f.Active.Value == connectionState).ToList().Count > 0;

            SetLinkState(RxLink, connectionCheck);
        }

        private void SetLinkState(ViewProperty<TriStateEnum> property, bool state)
        {
            if (state)
            {
                property.UpdateValue = TriStateEnum.Green;
            }
            else
            {
                property.UpdateValue = TriStateEnum.Off;
            }
        }
    }
}
