using System;
using System.Threading;

namespace AmpMonitor.Infrastructure
{
    /// <summary>
    /// Runs an action on a background thread, first after the initial wait and then once every
    /// period, while its state is Execute. It starts in Skip; Close ends it for good.
    /// </summary>
    public class ActionPoller
    {
        private enum PollerState
        {
            Skip,
            Execute,
            Close
        }

        private readonly Action mAction;
        private readonly int? mPeriod;
        private readonly AutoResetEvent mClosed = new AutoResetEvent(false);
        private volatile PollerState mState = PollerState.Skip;

        /// <summary>
        /// Polls at App's wait time, read again each cycle.
        /// </summary>
        public ActionPoller(Action action)
            : this(action, null, null)
        {
        }

        public ActionPoller(Action action, int period)
            : this(action, period, period)
        {
        }

        public ActionPoller(Action action, int period, int initialWait)
            : this(action, (int?)period, initialWait)
        {
        }

        private ActionPoller(Action action, int? period, int? initialWait)
        {
            mAction = action;
            mPeriod = period;
            new Thread(() => Run(initialWait)) { IsBackground = true }.Start();
        }

        public void SetStateToExecute()
        {
            if (mState != PollerState.Close)
                mState = PollerState.Execute;
        }

        public void SetStateToSkip()
        {
            if (mState != PollerState.Close)
                mState = PollerState.Skip;
        }

        public void SetStateToClose()
        {
            mState = PollerState.Close;
            mClosed.Set();
        }

        private void Run(int? initialWait)
        {
            var wait = initialWait ?? App.WaitTime;
            while (!mClosed.WaitOne(wait))
            {
                if (mState == PollerState.Execute)
                    mAction();

                wait = mPeriod ?? App.WaitTime;
            }
        }
    }
}
