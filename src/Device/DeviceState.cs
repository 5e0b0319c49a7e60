/*
 * Lazily created singleton, built under a lock, that keeps eight level slots and eight mute flags
 * and encodes them as hex strings. SetLevel and SetOutputMute map a module and a 1-based channel
 * to slot 2*module + channel - 1, so each module owns two slots. GetLevelValue and GetMuteValue
 * serialize whatever the slots hold at the time of the call.
 */
using AmpMonitor.Infrastructure;
using AmpMonitor.Model;

namespace AmpMonitor.Device
{
	public class DeviceState : ParseBase
	{
		static DeviceState _instance;
		readonly int[] mLevels = new int[8];

		public bool[] OutputMutes = new bool[8];

		DeviceState()
		{
			ShouldEnableMutes = new ViewProperty<bool> { UpdateValue = true };			
		}

		public bool GlobalStandBy { get; set; }

		public ViewProperty<bool> ShouldEnableMutes { get; private set; }

		public static DeviceState GetInstance()
		{
			lock (typeof(DeviceState))
			{
				return _instance ?? (_instance = new DeviceState());
			}
		}

		public void SetLevel(Module module, int channel, double level)
		{
			// For example, module 2, channel 2 gives slot 5; any index outside 0 to 7 throws.
			var index = 2 * (int)module + (channel - 1);
			mLevels[index] = SwapIntegerBytes(DecibleToLevel(level));
		}

		public string GetLevelValue()
		{
			// The result is "0F" followed by each slot formatted with at least two uppercase hex
			// digits.
			var value = "0F";
			for (var i = 0; i < 8; i++)
			{
				value += string.Format("{0:X2}", mLevels[i]);
			}

			return value;
		}

		public void SetOutputMute(Module module, int channel, bool state)
		{
			var index = 2 * (int) module + (channel - 1);
			OutputMutes[index] = state;
		}

		public string GetMuteValue()
		{
			var mutes = new byte[8];
			mutes[0] = 0x00;
			mutes[1] = 0x0f; // module mask
			mutes[2] = BoolToStateByte(GlobalStandBy, 0, 1); // global standby

			for (var i = 0; i < 4; i++)
			{
				mutes[3 + i] = 0x00;
				mutes[3 + i] |= BoolToStateByte(OutputMutes[i * 2], 1, 0);
				mutes[3 + i] |= BoolToStateByte(OutputMutes[1 + i * 2], 2, 0);
			}

			var value = string.Empty;
			for (var i = 0; i < 7; i++)
			{
				// Only bytes 0 to 6 are written, each with at least one digit, so the mask byte
				// 0x0f appears as "F".
				value += string.Format("{0:X1}", mutes[i]);
			}

			return value;
		}		
	}
}
