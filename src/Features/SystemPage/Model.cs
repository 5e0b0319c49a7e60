namespace AmpMonitor.Features.SystemPage
{
    /// <summary>
    /// The system page's three sections; they ask the device for their values once on creation.
    /// </summary>
    public class Model
    {
        public Model()
        {
            Rs485Data = new Rs485DataView();
            CobraNetData = new CobraNetDataView();
            EthernetData = new EthernetDataView();

            GetUpdateValues();
        }

        public virtual Rs485DataView Rs485Data { get; private set; }

        public virtual CobraNetDataView CobraNetData { get; private set; }

        public virtual EthernetDataView EthernetData { get; private set; }

        public void GetUpdateValues()
        {
            Rs485Data.GetValues();
            CobraNetData.GetValues();
            EthernetData.GetValues();
        }
    }
}
