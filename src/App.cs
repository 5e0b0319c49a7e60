using System;
using AmpMonitor.Infrastructure;

namespace AmpMonitor
{
    /// <summary>
    /// Program start, and the wait time that pollers given no period of their own run at.
    /// </summary>
    public static class App
    {
        private const int DefaultWaitTime = 500;

        static App()
        {
            WaitTime = DefaultWaitTime;
        }

        /// <summary>
        /// In milliseconds.
        /// </summary>
        public static int WaitTime { get; private set; }

        public static void SetWaitTime(int waitTime)
        {
            WaitTime = waitTime;
        }

        public static void SetDefaultWaitTime()
        {
            WaitTime = DefaultWaitTime;
        }

        [STAThread]
        public static void Main()
        {
            BootStrapper.Initialize();
            Presenters.ShowDialog("Main");
        }
    }
}
