using System;
using System.Linq;
using AmpMonitor.Device;
using AmpMonitor.Device.DspElements;
using AmpMonitor.Infrastructure;
using AmpMonitor.Events;
using System.Reactive.Linq;

namespace AmpMonitor.Features.MainDspPage
{
  /// <summary>
  /// Holds the output level in dB of each of the eight channels' compressors, filled from the
  /// replies to the Presenter's meter reads.
  /// </summary>
  public class Model
  {
    private const int NumberOfChannels = 8;

    /// <summary>
    /// The compressor output meter offset of each channel, index 0 for channel 1.
    /// </summary>
    private readonly int[] mMeterOffsets;
    private readonly ViewProperty<double>[] mMeters;

    public Model()
    {
      var dsp = DspProcessor.GetInstance();
      mMeterOffsets = Enumerable.Range(0, NumberOfChannels).Select(i => dsp.Compressor[i].output_meter.offset).ToArray();
      mMeters = Enumerable.Range(0, NumberOfChannels).Select(i => new ViewProperty<double>()).ToArray();

      DeviceMessageBus.AsObservable<HmiMessage>().Do(Handle).Subscribe();
    }

    public ViewProperty<double> Meter1 { get { return mMeters[0]; } }
    public ViewProperty<double> Meter2 { get { return mMeters[1]; } }
    public ViewProperty<double> Meter3 { get { return mMeters[2]; } }
    public ViewProperty<double> Meter4 { get { return mMeters[3]; } }
    public ViewProperty<double> Meter5 { get { return mMeters[4]; } }
    public ViewProperty<double> Meter6 { get { return mMeters[5]; } }
    public ViewProperty<double> Meter7 { get { return mMeters[6]; } }
    public ViewProperty<double> Meter8 { get { return mMeters[7]; } }

    /// <summary>
    /// Only read-only value echoes carrying exactly one integer argument are used; that argument is
    /// the offset that identifies which channel's output meter the data belongs to.
    /// </summary>
    private void Handle(HmiMessage info)
    {
      if(info.CommandEcho != "controlROValue") return;
      if(info.NumberOfArguments != 1) return;
      if(string.IsNullOrEmpty(info.FirstArgument)) return;

      int offset;
      if(!int.TryParse(info.FirstArgument, out offset)) return;

      // The first channel with a matching offset takes the reading.
      var channel = Array.IndexOf(mMeterOffsets, offset);
      if(channel < 0) return;

      mMeters[channel].UpdateValue = Cruncher.GetInstance().UncrunchGain(info.Data.ToInt());
    }
  }
}
