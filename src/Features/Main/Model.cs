/*
 * Builds the main window's bindable state at construction and never replaces it, since every
 * setter is private. Both per-module arrays get one entry per index from 0 to moduleCount - 1. The
 * connection state starts at Disconnected and the message starts empty. After that, callers change
 * only the values inside the views.
 */
using System.Linq;
using AmpMonitor.Infrastructure;
using AmpMonitor.Model;

namespace AmpMonitor.Features.Main
{
    /// <summary>
    /// Main window model: the connection state and address, the last message, and the live status
    /// views, one fault view and per module one signal and one status view.
    /// </summary>
    public class Model
    {
        public Model(int moduleCount)
        {
            DeviceConnectionState = new ViewProperty<ConnectionStateEnum>(ConnectionStateEnum.Disconnected);
            IpAddress = new ViewProperty<string>(string.Empty);
            Message = new ViewProperty<string>(string.Empty);

            FaultStatus = new FaultStatusDataView();
            // Each index is cast straight to Module, so entry 0 of both arrays belongs to Module1
            // and entry 3 to Module4. The enum names exactly four modules.
            ModuleSignals = Enumerable.Range(0, moduleCount).Select(i => new ModuleSignalDataView((Module)i)).ToArray();
            ModuleStatus = Enumerable.Range(0, moduleCount).Select(i => new ModuleStatusDataView((Module)i)).ToArray();
        }

        public virtual ViewProperty<ConnectionStateEnum> DeviceConnectionState { get; private set; }

        public virtual ViewProperty<string> IpAddress { get; private set; }

        public virtual ViewProperty<string> Message { get; private set; }

        public virtual FaultStatusDataView FaultStatus { get; private set; }

        public virtual ModuleSignalDataView[] ModuleSignals { get; private set; }

        public virtual ModuleStatusDataView[] ModuleStatus { get; private set; }

        public void DisplayMessage(string text)
        {
            Message.Value = text;
        }

        /// <summary>
        /// Flips whatever value is current without looking at the link: Disconnected becomes
        /// Connected, and Connected becomes Disconnected.
        /// </summary>
        public void ChangeConnectionState()
        {
            DeviceConnectionState.Value = DeviceConnectionState.Value == ConnectionStateEnum.Disconnected
                ? ConnectionStateEnum.Connected
                : ConnectionStateEnum.Disconnected;
        }
    }
}
