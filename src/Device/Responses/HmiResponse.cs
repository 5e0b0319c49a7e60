#region Using Directives

using System;
using AmpMonitor.Events;
using AmpMonitor.Infrastructure;

#endregion

namespace AmpMonitor.Device.Responses
{
  /// <summary>
  /// Parses a fixed-column HMI reply and publishes it as an HmiMessage on the device bus.
  /// </summary>
  public class HmiResponse : ParseBase
  {
    // This is the offset at which the control response starts
    private const int EchoPosition = 1;

    // Where the echo ends
    private const int EchoLength = 24;

    // Control ID, and message length is at this position
    private const int MessageLengthPosition = 46;

    // message length in HMI is three characters
    private const int MessageSize = 3;

    // Control Data starts here
    private const int DataPosition = 50;

    // Number of arguments is one character in length
    private const int NumberOfArgumentsPosition = 25;

    // Number of arguments length is one character
    private const int ByteSize = 1;

    // First argument is 10 bytes in length
    private const int FirstArgumentPosition = NumberOfArgumentsPosition + ByteSize;

    /// <summary>
    /// Compiles despite referring to ArgumentLength before it is declared, because constants may be
    /// declared in any order: 26 + 10 = 36.
    /// </summary>
    private const int SecondArgumentPosition = FirstArgumentPosition + ArgumentLength;

    private const int ArgumentLength = 10;

    public HmiResponse(ResponseData response)
    {
      CommandEcho = response.RawData.Substring(EchoPosition, EchoLength).TrimEnd();

      Length = Convert.ToInt32(response.RawData.Substring(MessageLengthPosition, MessageSize).TrimEnd());
      // Replies with a length over 200 are left unparsed and nothing is published.
      if (Length > 200)
        return;

      // Length counts from the start of the raw data, so the data is the characters from 50 up to
      // Length. A Length below 50 throws.
      Data = response.RawData.Substring(DataPosition, Length - DataPosition).TrimEnd();
      NumberOfArguments = Convert.ToInt32(response.RawData.Substring(NumberOfArgumentsPosition, 1));

      // Counts other than 1 or 2 leave both arguments null.
      switch (NumberOfArguments)
      {
        case 1:
          FirstArgument = response.RawData.Substring(FirstArgumentPosition, ArgumentLength).TrimEnd();
          break;
        case 2:
          FirstArgument = response.RawData.Substring(FirstArgumentPosition, ArgumentLength).TrimEnd();
          SecondArgument = response.RawData.Substring(SecondArgumentPosition, ArgumentLength).TrimEnd();
          break;
      }

      var message = new HmiMessage
      {
        CommandEcho = CommandEcho,
        Data = Data,
        NumberOfArguments = NumberOfArguments,
        FirstArgument = FirstArgument,
        SecondArgument = SecondArgument
      };

      DeviceMessageBus.Send(message);
    }

    public string CommandEcho { get; private set; }

    public int Length { get; private set; }

    public string Data { get; private set; }

    public int NumberOfArguments { get; private set; }

    public string FirstArgument { get; private set; }

    public string SecondArgument { get; private set; }
  }
}
