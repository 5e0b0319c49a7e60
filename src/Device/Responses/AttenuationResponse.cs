/*
 * Parses an attenuation reply as soon as it is constructed and publishes one AttenuationMessage
 * per channel on DeviceMessageBus. Characters 3 and 4 select the channel count. The remainder is
 * byte-swapped and read two characters per channel.
 */
using AmpMonitor.Events;
using AmpMonitor.Infrastructure;

namespace AmpMonitor.Device.Responses
{
	public class AttenuationResponse : ParseBase
	{
		const int ByteCount = 2;
		const int ResponseSize = 5;

		public AttenuationResponse(ResponseData response)
		{
			// Replies shorter than five characters are ignored, and nothing is sent.
			if (response.RawData.Length < ResponseSize) return;
			var channel = response.RawData.Substring(3, 2);
			var amount = response.RawData.Substring(5);
			var reversed = SwapBytes(amount);

			var channelCount = GetChannelCount(channel);
			// For example, code "0E" sends six messages, built from the first twelve characters of
			// the swapped text.
			for (var i = 0; i < channelCount; i++)
			{
				var rawValue = ConvertFrom(reversed.Substring(i * 2, 2));

				var msg = new AttenuationMessage
				{
					CurrentModule = ChannelToModule(i),
					Channel = ChannelToModuleChannel(i),
					Decible = LevelToDecibles(rawValue),
					RawValue = rawValue,
				};

				DeviceMessageBus.Send(msg);
			}
		}

		static int GetChannelCount(string channel)
		{
			if (string.IsNullOrEmpty(channel)) return 0;

			switch (channel)
			{
				case "0F":
					return 8;
				case "0E":
					return 6;
				case "0C":
					return 4;
				case "08":
					return 2;
			}

			// Any unknown code yields zero channels, so no message is sent.
			return 0;
		}
	}

}
