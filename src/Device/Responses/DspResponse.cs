/*
 * Splits a DSP reply into records and publishes each name/value field as a DspMessage on
 * DeviceMessageBus. The constructor drops a three-character header, then repeatedly cuts the next
 * record off at a backspace character; the record's first digit selects the DSP block and its
 * second digit the channel. The rest of the record goes to one Process method, which cuts it at
 * tab characters and sends one message per field. Each handler reads a three-character parameter
 * name, then a fixed-width number for router, parametric EQ and mixer blocks, then the value as
 * text.
 */
using System;
using AmpMonitor.Events;
using AmpMonitor.Infrastructure;

namespace AmpMonitor.Device.Responses
{
    public class DspResponse
    {
        #region Constructor

        public DspResponse(ResponseData response)
        {
            string text;
            // RawData shorter than three characters makes Substring throw.
            string records = response.RawData.Substring(3);

            // Bodies under five characters are ignored, so no messages are sent for them.
            if (records.Length < 5) return;

            while (records != null)
            {
                // Example: "41frq1100\t\b" has its backspace at 10, giving type 4, channel 1 and
                // text "frq1100\t", which ProcessParaEq reads as parameter frq, number 1, value
                // 100.
                int index = records.IndexOf('\b');
                int type = 0;
                int channel = 0;

                // A record needs type and channel before its separator; an index of -1 (no
                // separator left), 0 or 1 ends parsing, and any text after the last separator is
                // dropped.
                if (index > 1)
                {
                    // Convert.ToInt32 throws FormatException if either leading character is not a
                    // digit.
                    channel = Convert.ToInt32(records.Substring(1, 1));
                    type = Convert.ToInt32(records.Substring(0, 1));
                    text = records.Substring(0, index);
                    text = text.Remove(0, 2);
                    // The separator is removed with the record, so the next pass starts at the
                    // following record.
                    records = records.Remove(0, index + 1);
                }
                else
                {
                    records = null;
                    return;
                }

                // Types outside 0 to 5 send nothing, but their record has already been consumed,
                // so parsing continues with the next one.
                switch (type)
                {
                    case 0:
                        ProcessDucker(channel, text);
                        break;
                    case 1:
                        ProcessCompressor(channel, text);
                        break;
                    case 2:
                        ProcessMixer(channel, text);
                        break;
                    case 3:
                        ProcessRouter(text);
                        break;
                    case 4:
                        ProcessParaEq(channel, text);
                        break;
                    case 5:
                        ProcessSine(text);
                        break;
                }
            }
        }

        #endregion

        #region Private methods

        private static void ProcessSine(string sineData)
        {
            int index = 1;

            // The loop runs while a tab exists past position 0; an empty field or text after the
            // last tab stops it, and a field under three characters makes Substring throw.
            while ((index = sineData.IndexOf('\t')) > 0)
            {
                string sineSingleValue = sineData.Substring(0, index);

                // The first three characters are the parameter name; the rest up to the tab is the
                // value, kept as text.
                string parameter = sineSingleValue.Substring(0, 3);
                string val = sineSingleValue.Substring(3, index - 3);

                var dspMsg = new DspMessage(DspType.Sine)
                {
                    Parameter = parameter,
                    Value = val
                };

                DeviceMessageBus.Send(dspMsg);

                // Dropping the field and its tab lets the next IndexOf find the following field.
                sineData = sineData.Remove(0, index + 1);
            }
        }

        /// <summary>
        /// Router and sine data take no channel, so the record's channel digit is not passed to
        /// them.
        /// </summary>
        private static void ProcessRouter(string routerData)
        {
            int index = 1;

            while ((index = routerData.IndexOf('\t')) > 0)
            {
                string routerSingleValue = routerData.Substring(0, index);
                string parameter = routerSingleValue.Substring(0, 3);
                // Router fields need at least five characters before the tab; "inp0312\t" gives
                // parameter inp, number 03, value 12.
                string num = routerSingleValue.Substring(3, 2);
                string val = routerSingleValue.Substring(5, index - 5);

                var dspMsg = new DspMessage(DspType.Router)
                {
                    Parameter = parameter,
                    Number = num,
                    Value = val
                };

                DeviceMessageBus.Send(dspMsg);

                routerData = routerData.Remove(0, index + 1);
            }
        }

        private static void ProcessParaEq(int channel, string eqData)
        {
            int index = 1;

            while ((index = eqData.IndexOf('\t')) > 0)
            {
                string eqSingleValue = eqData.Substring(0, index);
                string parameter = eqSingleValue.Substring(0, 3);
                // Parametric EQ has a one-character number after the name, so its fields need at
                // least four characters.
                string num = eqSingleValue.Substring(3, 1);
                string val = eqSingleValue.Substring(4, index - 4);

                var dspMsg = new DspMessage(DspType.Parametric)
                {
                    ChannelNumber = channel,
                    Parameter = parameter,
                    Number = num,
                    Value = val
                };

                DeviceMessageBus.Send(dspMsg);

                eqData = eqData.Remove(0, index + 1);
            }
        }

        private static void ProcessCompressor(int channel, string compressorData)
        {
            int index = 1;

            // Same field layout as ProcessSine, with the record's channel attached to each
            // message.
            while ((index = compressorData.IndexOf('\t')) > 0)
            {
                string compressorSingleValue = compressorData.Substring(0, index);
                string parameter = compressorSingleValue.Substring(0, 3);
                string val = compressorSingleValue.Substring(3, index - 3);

                var dspMsg = new DspMessage(DspType.Compressor)
                {
                    ChannelNumber = channel,
                    Parameter = parameter,
                    Value = val
                };

                DeviceMessageBus.Send(dspMsg);

                compressorData = compressorData.Remove(0, index + 1);
            }
        }

        private static void ProcessDucker(int channel, string duckerData)
        {
            int index = 1;

            // Same layout as ProcessCompressor; only the DspType differs.
            while ((index = duckerData.IndexOf('\t')) > 0)
            {
                string duckerSingleValue = duckerData.Substring(0, index);
                string parameter = duckerSingleValue.Substring(0, 3);
                string val = duckerSingleValue.Substring(3, index - 3);

                var dspMsg = new DspMessage(DspType.Ducker)
                {
                    ChannelNumber = channel,
                    Parameter = parameter,
                    Value = val
                };

                DeviceMessageBus.Send(dspMsg);

                duckerData = duckerData.Remove(0, index + 1);
            }
        }

        private static void ProcessMixer(int channel, string mixerData)
        {
            int index = 1;

            while ((index = mixerData.IndexOf('\t')) > 0)
            {
                string mixerSingleValue = mixerData.Substring(0, index);
                string parameter = mixerSingleValue.Substring(0, 3);
                // Like ProcessParaEq, the mixer reads a one-character number between the name and
                // the value.
                string num = mixerSingleValue.Substring(3, 1);
                string val = mixerSingleValue.Substring(4, index - 4);

                var dspMsg = new DspMessage(DspType.Mixer)
                {
                    ChannelNumber = channel,
                    Parameter = parameter,
                    Number = num,
                    Value = val
                };

                DeviceMessageBus.Send(dspMsg);

                mixerData = mixerData.Remove(0, index + 1);
            }
        }

        #endregion
    }
}
