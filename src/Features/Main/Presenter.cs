/*
 * Drives the main window: it connects to and disconnects from the device at the model's IP address
 * and gates the four page commands on the connection state. A poller that executes AuxCommand(4)
 * is switched on after a successful connect, paused while any page dialog is open and on
 * disconnect. Connecting validates the address, waits, checks the connection manager, then asks
 * for the system description.
 */
namespace AmpMonitor.Features.Main
{
    using System;
    using System.Threading;
    using AmpMonitor.Infrastructure;
    using AmpMonitor.Model;
    using Device;
    using Device.Commands;
    using Events;

    public class Presenter : AbstractPresenter<Model, View>
    {
        #region Constructors

        public Presenter()
        {
            Model = new Model(4);

            // The poller is only created here; it starts executing after TryConnect succeeds.
            mPoller = new ActionPoller(() => CommandBus.Execute(new AuxCommand(4)));
        }

        #endregion
        #region Properties

        /// <summary>
        /// Each page check returns a new Fact tied to DeviceConnectionState that is true only while
        /// the state is Connected; all four pages share this rule.
        /// </summary>
        public Fact CanShowSystemPage
        {
            get
            {
                return GetConnectedState();
            }
        }
        public Fact CanShowCobraNetPage
        {
            get
            {
                return GetConnectedState();
            }
        }
        public Fact CanShowMainDspPage
        {
            get
            {
                return GetConnectedState();
            }
        }
        public Fact CanShowPresetPage
        {
            get
            {
                return GetConnectedState();
            }
        }
        #endregion

        #region Private Members

        /// <summary>
        /// Never signalled in this class, so each WaitOne with a timeout simply blocks the calling
        /// thread for that many milliseconds.
        /// </summary>
        private readonly AutoResetEvent mWait = new AutoResetEvent(false);
        private readonly ActionPoller mPoller;
        private AutoResetEvent mPollWait = new AutoResetEvent(false);

        #endregion
        #region Public_Methods

        public void OnShowSystemPage()
        {
            ProtectedPresenterShow("SystemPage");
        }
        public void OnShowCobraNetPage()
        {
            ProtectedPresenterShow("CobraNetPage");
        }

        public void OnShowMainDspPage()
        {
            ProtectedPresenterShow("MainDspPage");
        }

        public void OnShowPresetPage()
        {
            ProtectedPresenterShow("Preset");
        }

        /// <summary>
        /// Disconnected leads to a connect attempt, any other state to a disconnect; the model's
        /// state flips only when the attempt reports success, and TryDisconnect always does.
        /// </summary>
        public void OnChangeConnectionState()
        {

            var succeeded = (Model.DeviceConnectionState.Value == ConnectionStateEnum.Disconnected) ? TryConnect() : TryDisconnect();

            if (succeeded)
            {
                Model.ChangeConnectionState();
            }
        }

        #endregion

        #region Private Members
        private Fact GetConnectedState()
        {
            return new Fact(Model.DeviceConnectionState, () => (ConnectionStateEnum) Model.DeviceConnectionState == ConnectionStateEnum.Connected);
        }

        /// <summary>
        /// ShowDialog blocks until the page closes, so polling stays paused for exactly the time
        /// the page is open.
        /// </summary>
        private void ProtectedPresenterShow(string viewToShow)
        {
            mPoller.SetStateToSkip();

            Presenters.ShowDialog(viewToShow);

            mPoller.SetStateToExecute();
        }
        /// <summary>
        /// An invalid address fails without touching the connection. After 500 ms the connection
        /// manager must report connected, else the connection is cleared and a message shown; after
        /// another 100 ms the system description is requested and polling starts.
        /// </summary>
        private bool TryConnect()
        {
            if (ValidateIpAddress(Model.IpAddress.Value) == false)
            {
                return false;
            }
            CommandBus.SetConnection(Model.IpAddress, Constants.DevicePort);

            this.mWait.WaitOne(500);

            if (IoC.Resolve<IConnectionManager>().IsConnected == false)
            {
                CommandBus.ClearConnection();
                Model.DisplayMessage("Unable to connect to the device.");
                return false;
            }

            this.mWait.WaitOne(100);

            CommandBus.Execute(new SysDescCommand());

            mPoller.SetStateToExecute();
            return true;
        }

        private bool TryDisconnect()
        {
            mPoller.SetStateToSkip();
            DisconnectFromDevice();
            DeviceMessageBus.Send(new ConnectionMessage { ConnectionEvent = ConnectionEventType.Disconnected, EventMessage = "Disconnected from the device." });
            Model.DisplayMessage("Disconnected from the device.");
            return true;
        }

        private static void DisconnectFromDevice()
        {
            CommandBus.ClearConnection();
        }

        private static bool ValidateIpAddress(string ipAddress)
        {
            // Splitting on '.' keeps empty parts, so "10.0.0.1." yields five parts and fails.
            return ValidateIpAddress(ipAddress.Split('.'));
        }
        private static bool ValidateOctect(string octect)
        {
            short result;

            // short.TryParse allows a sign and surrounding spaces, so "+1" passes; "256" fails the
            // range check and "99999" fails to parse.
            return short.TryParse(octect, out result) && result >= 0 && result <= 255;
        }
        private static bool ValidateIpAddress(string[] ipaddress)
        {
            if (ipaddress.Length != 4)
            {
                return false;
            }

            return (ValidateOctect(ipaddress[0]) && ValidateOctect(ipaddress[1]) && ValidateOctect(ipaddress[2]) && ValidateOctect(ipaddress[3]));
        }

        #endregion
    }
}
