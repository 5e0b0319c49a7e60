/*
 * Builds byte payloads for text commands: a trimmed command string gets a two-character prefix and
 * a trailing newline, and is then encoded as UTF-8.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace AmpMonitor.Device.Commands
{
    public abstract class DeviceCommandBase : IDeviceCommand
    {
        public virtual IEnumerable<byte> CommandData { get; set; }

        [SuppressMessage("Microsoft.Design", "CA1055:UriReturnValuesShouldNotBeStrings", Justification = "Required.")]
        internal IEnumerable<byte> CreateHmiReadCommand(string command)
        {
            // Trimming first keeps stray spaces out from between prefix and command: " rxStatus 3
            // " becomes "10rxStatus 3\n".
            command = command.Trim();
            var commandToEncode = string.Format("10{0}", command);

            return (ValidateHmiCommand(command)) ? EncodeCommand(commandToEncode) : null;
        }

        internal IEnumerable<byte> CreateHmiWriteCommand(string command)
        {
            command = command.Trim();
            // Same as the read form, but with the prefix 11.
            var commandToEncode = string.Format("11{0}", command);

            return (ValidateHmiCommand(command)) ? EncodeCommand(commandToEncode) : null;
        }

        private static bool ValidateHmiCommand(string command)
        {
            return true;
        }

        /// <summary>
        /// The newline terminates each command; the result is a byte array exposed as a sequence.
        /// </summary>
        internal IEnumerable<byte> EncodeCommand(string commandToEncode)
        {
            return Encoding.UTF8.GetBytes(commandToEncode + '\n');
        }
    }
}
