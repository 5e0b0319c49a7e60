/*
 * Shared helpers for response parsers that read hex text from the device: pair swapping, hex
 * parsing, channel-to-module mapping and a linear level-to-decibel scale.
 */
using System;
using System.Globalization;
using System.Linq;
using AmpMonitor.Model;

namespace AmpMonitor.Infrastructure
{
    public abstract class ParseBase
    {
        const double MinValue = -51.75;
        const double Range = 63.75;
        const double Max = 255;

        /// <summary>
        /// Swaps each pair of characters, so "A1B2" becomes "1A2B"; with an odd length the last
        /// character stays in place.
        /// </summary>
        internal string SwapBytes(string s)
        {
            var charArray = s.ToCharArray();

            int position = 0;
            for (int i = 0; i < charArray.Count()/2; i++)
            {
                var temp = charArray[position];

                charArray[position] = charArray[position + 1];
                charArray[position + 1] = temp;

                position = position + 2;
            }

            return new string(charArray);
        }

        internal int SwapIntegerBytes(int value)
        {
            // Swaps the two low nibbles, so 0x3C becomes 0xC3; bits above the low byte are
            // dropped.
            return ((value & 0xF) << 4) | ((value >> 4) & 0xF);
        }

        internal int GetInteger(string data, int startIndex, int length)
        {
            return GetInteger(data, new DataPosition(startIndex, length));
        }

        internal int GetInteger(string data, DataPosition position)
        {
            return ConvertFrom(data.Substring(position.StartIndex, position.Length));
        }

        /// <summary>
        /// Parses hex text without a prefix; non-hex text throws FormatException.
        /// </summary>
        internal int ConvertFrom(string hexString)
        {
            return int.Parse(hexString, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }

        internal byte BoolToStateByte(bool state, byte trueByte, byte falseByte)
        {
            return (state) ? trueByte : falseByte;
        }

        /// <summary>
        /// Channels 0 and 1 give Module1. Otherwise an even channel n is cast from n / 2 and an odd
        /// one from (n - 1) / 2, so 4 and 5 both give the Module with value 2.
        /// </summary>
        internal Module ChannelToModule(int channel)
        {
            if (channel == 0 || channel == 1)
            {
                return Module.Module1;
            }
            
            if (channel%2 == 0)
            {
                return (Module) (channel/2);
            }
            return (Module) ((channel - 1)/2);
        }

        /// <summary>
        /// Even channels map to the module's channel 1 and odd ones to its channel 2.
        /// </summary>
        internal int ChannelToModuleChannel(int channel)
        {
            if (channel%2 == 0)
            {
                return 1;
            }
            return 2;
        }

        /// <summary>
        /// Max is a double, so this is not integer division, and each level step is 0.25: 0 gives
        /// -51.75, 128 gives -19.75, and 255 gives 12.0.
        /// </summary>
        internal double LevelToDecibles(int level)
        {
            return ((level/Max)*Range) + MinValue;
        }

        /// <summary>
        /// Inverse scale: 0 gives |-51.75 - 0| / 63.75 * 255 = 207; Convert.ToInt32 rounds to the
        /// nearest integer, with halves going to even.
        /// </summary>
        internal int DecibleToLevel(double db)
        {
            return Convert.ToInt32((Math.Abs(MinValue - db)/Range)*Max);
        }
    }
}
