/*
 * Keeps a raw response string, its trailing-whitespace-trimmed copy, and its one- and
 * three-character prefixes.
 */
namespace AmpMonitor.Device.Responses
{
  public class ResponseData
  {
    public ResponseData(string commandStream)
    {
      // Guard against partial messages
      if (commandStream.Length < 3)
        return;

      RawData = commandStream;
      CommandData = commandStream.TrimEnd();
      CommandType = commandStream.Substring(0,1);
      SignalType = CommandData.Substring(0, 3);
    }

    public string CommandType { get; private set; }
    public string SignalType { get; private set; }
    public string CommandData { get; private set; }
    public string RawData { get; private set; }
  }
}
