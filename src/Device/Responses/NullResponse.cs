/*
 * Accepts response data and ignores it; the constructor does nothing.
 */
#region Using Directives


#endregion

namespace AmpMonitor.Device.Responses
{
  internal class NullResponse
  {
    public NullResponse(ResponseData response)
    {
    }
  }
}
