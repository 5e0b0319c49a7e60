/*
 * Keeps the shared DspProcessor state in step with DSP parameter messages from the device. The
 * constructor sets SelectedPreset to 0 and subscribes Handle to DspMessage traffic on the device
 * message bus. Handle picks a processor by DSP type. Each processor decodes the parameter code and
 * number and writes the value into the matching element of the DspProcessor singleton, indexed by
 * channel where the element is per channel. Types, parameter codes and numbers that match no case
 * are ignored.
 */
using AmpMonitor.Device.DspElements;
using System;
using System.Globalization;
using AmpMonitor.Device;
using AmpMonitor.Events;
using AmpMonitor.Infrastructure;
using System.Reactive.Linq;
using AmpMonitor.Device.Commands;

namespace AmpMonitor.Features.Preset
{
  public class Model
  {
    public Model()
    {
      this.SelectedPreset = new ViewProperty<int>(0);
      DeviceMessageBus.AsObservable<DspMessage>().Do(Handle).Subscribe();
    }

    public ViewProperty<int> SelectedPreset { get; private set; }

    /// <summary>
    /// Static because it touches only the DspProcessor singleton, never this instance; any DspType
    /// without a case here is dropped.
    /// </summary>
    private static void Handle(DspMessage info)
    {
      switch (info.DspType)
      {
        case DspType.Parametric:
          ParametricProcessor(info);
          break;
        case DspType.Mixer:
          MixerProcessor(info);
          break;
        case DspType.Ducker:
          DuckerProcessor(info);
          break;
        case DspType.Compressor:
          CompressorProcessor(info);
          break;
        case DspType.Router:
          RouterProcessor(info);
          break;
        case DspType.Sine:
          SineProcessor(info);
          break;
      }
    }

    private static void CompressorProcessor(DspMessage info)
    {
      // The value is converted with the invariant culture, so a dot is read as the decimal
      // separator on any machine. The conversion runs before the parameter is checked, so a value
      // that cannot be converted throws even when the parameter code would have been ignored.
      double value = Convert.ToDouble(info.Value, CultureInfo.InvariantCulture);
      // Codes are matched after lower-casing, so "THR" and "thr" both set the threshold.
      switch (info.Parameter.ToLowerInvariant())
      {
          case "thr":
              DspProcessor.GetInstance().Compressor[info.ChannelNumber].eThreshold = value;
              break;
          case "rto":
              DspProcessor.GetInstance().Compressor[info.ChannelNumber].eRatio = value;
              break;
          case "rel":
              DspProcessor.GetInstance().Compressor[info.ChannelNumber].eRelease = value;
              break;
          case "att":
              DspProcessor.GetInstance().Compressor[info.ChannelNumber].eAttack = value;
              break;
          case "byp":
              // Convert.ToBoolean on a double gives false only for zero, so 0 clears bypass and
              // any other value, such as 1 or 0.5, sets it.
              DspProcessor.GetInstance().Compressor[info.ChannelNumber].eBypass = Convert.ToBoolean(value);
              break;
      }
    }

    private static void DuckerProcessor(DspMessage info)
    {
      double value = Convert.ToDouble(info.Value, CultureInfo.InvariantCulture);
      // Uses the same codes as the compressor for threshold, release, attack and bypass, plus
      // "dpt" for eDepth and "hlt" for eHoldTime.
      switch (info.Parameter.ToLowerInvariant())
      {
          case "thr":
              DspProcessor.GetInstance().Ducker[info.ChannelNumber].eThreshold = value;
              break;
          case "dpt":
              DspProcessor.GetInstance().Ducker[info.ChannelNumber].eDepth = value;
              break;
          case "rel":
              DspProcessor.GetInstance().Ducker[info.ChannelNumber].eRelease = value;
              break;
          case "att":
              DspProcessor.GetInstance().Ducker[info.ChannelNumber].eAttack = value;
              break;
          case "hlt":
              DspProcessor.GetInstance().Ducker[info.ChannelNumber].eHoldTime = value;
              break;
          case "byp":
              DspProcessor.GetInstance().Ducker[info.ChannelNumber].eBypass = Convert.ToBoolean(value);
              break;
      }
    }

    private static void MixerProcessor(DspMessage info)
    {
        double value = Convert.ToDouble(info.Value, CultureInfo.InvariantCulture);
        // Number selects the mixer input for mute and position: 1 is A, 2 is B and 3 is the mix.
        int number = Convert.ToInt32(info.Number);
      switch (info.Parameter.ToLowerInvariant())
      {
        case "mut":
          switch (number)
          {
              case 1:
                  DspProcessor.GetInstance().Mixer[info.ChannelNumber].muteA = Convert.ToBoolean(value);
                  break;
              case 2:
                  DspProcessor.GetInstance().Mixer[info.ChannelNumber].muteB = Convert.ToBoolean(value);
                  break;
              case 3:
                  DspProcessor.GetInstance().Mixer[info.ChannelNumber].muteMix = Convert.ToBoolean(value);
                  break;
          }
          break;
        // Solo is written only for inputs A and B, so number 3 or any other number falls through
        // here unchanged.
        case "slo":
          switch (number)
          {
              case 1:
                  DspProcessor.GetInstance().Mixer[info.ChannelNumber].soloA = Convert.ToBoolean(value);
                  break;
              case 2:
                  DspProcessor.GetInstance().Mixer[info.ChannelNumber].soloB = Convert.ToBoolean(value);
                  break;
          }
          break;
        // Writes the position of A, B or the mix using the same 1 to 3 numbering as mute.
        case "slr":
          switch (number)
          {
              case 1:
                  DspProcessor.GetInstance().Mixer[info.ChannelNumber].posA = value;
                  break;
              case 2:
                  DspProcessor.GetInstance().Mixer[info.ChannelNumber].posB = value;
                  break;
              case 3:
                  DspProcessor.GetInstance().Mixer[info.ChannelNumber].posMix = value;
                  break;
          }
          break;
      }
    }

    private static void ParametricProcessor(DspMessage info)
    {
      double value = Convert.ToDouble(info.Value, CultureInfo.InvariantCulture);
      // For bandwidth, gain and frequency, Number indexes the band arrays directly.
      int number = Convert.ToInt32(info.Number);
      switch (info.Parameter.ToLowerInvariant())
      {
          case "bwt":
              DspProcessor.GetInstance().Peq[info.ChannelNumber].eBW[number] = value;
              break;
          case "gai":
              DspProcessor.GetInstance().Peq[info.ChannelNumber].eGain[number] = value;
              break;
          case "frq":
              DspProcessor.GetInstance().Peq[info.ChannelNumber].eFreq[number] = value;
              break;
          case "byp":
              // Bypass flags are indexed with Number shifted down by 8, so number 9 writes eByp[1]
              // and number 8 writes eByp[0].
              DspProcessor.GetInstance().Peq[info.ChannelNumber].eByp[number - 8] = Convert.ToBoolean(value);
              break;
      }
    }

    private static void RouterProcessor(DspMessage info)
    {
      // Number picks the output slot and Value is the input routed to it, so Number 2 with Value 5
      // sets OutputSelect[2].val to 5. Unlike the other processors, Value is converted to an
      // integer with no culture argument.
      int output = Convert.ToInt32(info.Number);
      int input = Convert.ToInt32(info.Value);
      DspProcessor.GetInstance().MatrixRouter.OutputSelect[output].val = input;
    }

    private static void SineProcessor(DspMessage info)
    {
      // The sine generator is one shared element, so ChannelNumber plays no part in these writes.
      double value = Convert.ToDouble(info.Value, CultureInfo.InvariantCulture);
      switch (info.Parameter.ToLowerInvariant())
      {
          case "gai":
              DspProcessor.GetInstance().SineGen.Gain = value;
              break;
          case "frq":
              DspProcessor.GetInstance().SineGen.Freq = value;
              break;
      }
    }

    private void Log(DspMessage info)
    {
      string.Format("Type: {0}, Channel: {1}, Parameter: {2}, Number: {3}, Value: {4}",
                      Enum.GetName(typeof(DspType), info.DspType), info.ChannelNumber, info.Parameter, info.Number,
                      info.Value);
    }

  }
}
