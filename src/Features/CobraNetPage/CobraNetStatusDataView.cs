/*
 * Holds the CobraNet status values shown to the user and keeps them in step with device replies.
 * The constructor subscribes Handle to every HmiMessage on the device message bus and immediately
 * requests the error code and count. Handle routes each reply by its echoed command name into the
 * matching ViewProperty, turning numbers into tri-state lights where needed. Error counts are
 * shown relative to the first count received after start or after ClearErrorCount. A user change
 * to ConductorPriority sends a set command and mirrors the value into the shared DspProcessor
 * instance.
 */
using System;
using System.Reactive.Linq;

using AmpMonitor.Device.Commands;
using AmpMonitor.Device.DspElements;
using AmpMonitor.Events;
using AmpMonitor.Infrastructure;
using AmpMonitor.Model;

namespace AmpMonitor.Features.CobraNetPage
{
    public class CobraNetStatusDataView
    {
        /// <summary>
        /// mCountErrors stays false until a baseline count has been captured.
        /// </summary>
        private bool mCountErrors;
        private int mInitialErrorCount;

        public CobraNetStatusDataView()
        {
            ErrorCount = new ViewProperty<int>();
            LastErrorCode = new ViewProperty<int>();
            ConductorPriority = new ViewProperty<int>(SetConductorPriority);
            ConductorStatus = new ViewProperty<TriStateEnum>();
            Link = new ViewProperty<TriStateEnum>();

            // Do followed by an empty Subscribe runs Handle for every HmiMessage, including
            // replies meant for other views; the switch ignores names it does not know.
            DeviceMessageBus.AsObservable<HmiMessage>().Do(i => Handle(i)).Subscribe();
            GetErrors();
        }

        public virtual ViewProperty<int> ErrorCount 
        { get; private set; }

        public virtual ViewProperty<int> LastErrorCode 
        { get; private set; }
        
        public virtual ViewProperty<int> ConductorPriority 
        { get; private set; }
        
        public virtual ViewProperty<TriStateEnum> ConductorStatus 
        { get; private set; }
        
        public virtual ViewProperty<TriStateEnum> Link
        { get; private set; }

        private void Handle(HmiMessage info)
        {
            switch (info.CommandEcho)
            {
                case "errorCode":
                    SetPropertyValue(LastErrorCode, info.Data.ToInt());
                    break;

                case "errorCount":
                    SetPropertyValue(ErrorCount, ProcessErrorCount(info.Data.ToInt()));
                    break;

                case "conductorPriority":
                    // UpdateConductorPriority also writes the parsed value into DspProcessor
                    // before it is shown.
                    SetPropertyValue(ConductorPriority, UpdateConductorPriority(info.Data));
                    break;

                case "conductorStatus":
                    SetPropertyValue(ConductorStatus, info.Data.ToInt(), TriStateEnum.Green);
                    break;

                case "linkStatus":
                    SetPropertyValue(Link, info.Data.ToInt(), TriStateEnum.Green);
                    break;
            }
        }

        /// <summary>
        /// Example: a first reply of 17 sets the baseline and shows 0, and a later reply of 20
        /// shows 3.
        /// </summary>
        private int ProcessErrorCount(int value)
        {
            if (!mCountErrors)
            {
                mInitialErrorCount = value;
                mCountErrors = true;
            }

            return value - mInitialErrorCount;
        }

        private void SetPropertyValue(ViewProperty<int> property, int i)
        {
            property.UpdateValue = i;
        }

        private void SetPropertyValue(ViewProperty<TriStateEnum> property, int i, TriStateEnum trueState)
        {
            // For example, a linkStatus of 1 shows Green and 0 shows Off.
            property.UpdateValue = (i != 0) ? trueState : TriStateEnum.Off;
        }

        /// <summary>
        /// Runs as the ConductorPriority change callback. It sends, for example,
        /// "11conductorPriority 3", then stores the same value in DspProcessor without waiting for
        /// a reply.
        /// </summary>
        private void SetConductorPriority()
        {
            string cmd = "conductorPriority";
            string data = ConductorPriority.Value.ToString();
            string command = string.Format("{0} {1}", cmd, data);

            CommandBus.Execute(new SimpleHmiSetCommand(command));
            UpdateConductorPriority(data);

        }

        private int UpdateConductorPriority(string value)
        {
            // Convert.ToInt32 throws FormatException on non-numeric text and returns 0 for null.
            int priority = Convert.ToInt32(value);
            DspProcessor.GetInstance().ConductorPriorityValue = priority;

            return priority;
        }

        public void ClearErrorCount()
        {
            // Clearing the flag makes the next errorCount reply the new baseline, so the shown
            // count restarts at 0.
            mCountErrors = false;
            LastErrorCode.Value = 0;
            ErrorCount.Value = 0;
        }

        public void GetErrors()
        {
            CommandBus.Execute(new ErrorCodeCommand(), new ErrorCountCommand());
        }
    }
}
