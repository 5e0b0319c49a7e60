/*
 * Creates the CobraNet page model and an ActionPoller that runs Model.GetUpdatedValues, with a
 * poll time of 8000 after an initial wait of 250, and stops the poller when the presenter is
 * disposed. The handlers send CobraNet setup commands or reset the error baseline.
 */
using AmpMonitor.Device.Commands;
using AmpMonitor.Infrastructure;

namespace AmpMonitor.Features.CobraNetPage
{
    public class Presenter : AbstractPresenter<Model, View>
    {
        private const int InitialPollWait = 250;
        private const int PollTime = 1000 * 8;
        
        private readonly ActionPoller mPoller;

        public Presenter()
        {
            Model = new Model(4, 8);
            // The handler is attached before the poller starts, so disposal always reaches
            // TerminatePoller.
            Disposed += TerminatePoller;
            
            mPoller = new ActionPoller(() => Model.GetUpdatedValues(),
                                                    PollTime, InitialPollWait);
            
            mPoller.SetStateToExecute();
        }

        public void TerminatePoller()
        {
            mPoller.SetStateToClose();
        }

        public void OnTransmitterUpdate()
        {
            // The transmitter update uses selector 2 (sent as "62") and the receiver update uses
            // selector 1 ("61").
            CommandBus.Execute(new CobraNetSetupCommand(2));
        }

        public void OnReceiverUpdate()
        {
            CommandBus.Execute(new CobraNetSetupCommand(1));
        }

        public void OnResetErrors()
        {
            Model.CobraNetStatusData.ClearErrorCount();
        }
    }
}
