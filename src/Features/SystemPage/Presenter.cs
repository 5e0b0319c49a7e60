/*
 * Forwards System page actions to the Model. OnUpdate asks for fresh values, and each On...Set
 * handler pushes one edited setting through the matching data view of the Model.
 */
namespace AmpMonitor.Features.SystemPage
{
    using AmpMonitor.Infrastructure;

    public class Presenter : AbstractPresenter<Model, View>
    {
        public Presenter()
        {
            // The Model is created here, and every handler relies on it already existing.
            Model = new Model();
        }

        public void OnUpdate()
        {
            Model.GetUpdateValues();
        }

        public void OnBridgeStatusSet()
        {
            Model.Rs485Data.UpdateBridgeStatus();
        }

        public void OnAddressSet()
        {
            Model.Rs485Data.UpdateAddress();
        }

        public void OnPortModeSet()
        {
            Model.Rs485Data.UpdatePortMode();
        }

        public void OnRemoteMacAddressSet()
        {
            Model.Rs485Data.UpdateMacAddress();
        }

        public void OnCobraNetAddressSet()
        {
            Model.CobraNetData.UpdateIpAddress();
        }

        public void OnEthernetAddressSet()
        {
            Model.EthernetData.UpdateIpAddress();
        }
    }
}
