/*
 * Builds the per-channel DSP view model. It creates one data view for each processing stage, all
 * for the same channel number: ducker, zone mixer, high-pass, eight parametric bands, low-pass and
 * compressor. The constructor then subscribes Handle to HMI messages on the device message bus.
 * Handle routes controlROValue data to the ducker meters or the compressor region by matching the
 * parsed offset.
 */
using System;
using AmpMonitor.Device;
using AmpMonitor.Infrastructure;
using AmpMonitor.Events;
using System.Reactive.Linq;
using AmpMonitor.Model;

namespace AmpMonitor.Features.DspChannel
{
  public class Model
  {
    private const double MeterOffset = 13.5;

    /// <summary>
    /// The views are created before the subscription because Handle dereferences Ducker and
    /// Compressor as soon as a message arrives. ChannelNumber is assigned before SetPageName, which
    /// reads it.
    /// </summary>
    public Model(int channel)
    {
      Ducker = new DuckerDataView(channel);
      ZoneMixer = new ZoneMixerDataView(channel);
      HighPass = new HighPassDataView(channel);
      Band1 = new ParametricDataView(channel, 1);
      Band2 = new ParametricDataView(channel, 2);
      Band3 = new ParametricDataView(channel, 3);
      Band4 = new ParametricDataView(channel, 4);
      Band5 = new ParametricDataView(channel, 5);
      Band6 = new ParametricDataView(channel, 6);
      Band7 = new ParametricDataView(channel, 7);
      Band8 = new ParametricDataView(channel, 8);
      LowPass = new LowPassDataView(channel);
      Compressor = new CompressorDataView(channel);
      ChannelNumber = channel;
      SetPageName();
      DeviceMessageBus.AsObservable<HmiMessage>().Do(Handle).Subscribe();
    }

    public int ChannelNumber { get; private set; }
    public string PageName { get; private set; }

    public DuckerDataView Ducker { get; private set; }
    public ZoneMixerDataView ZoneMixer { get; private set; }
    public HighPassDataView HighPass { get; private set; }
    public ParametricDataView Band1 { get; private set; }
    public ParametricDataView Band2 { get; private set; }
    public ParametricDataView Band3 { get; private set; }
    public ParametricDataView Band4 { get; private set; }
    public ParametricDataView Band5 { get; private set; }
    public ParametricDataView Band6 { get; private set; }
    public ParametricDataView Band7 { get; private set; }
    public ParametricDataView Band8 { get; private set; }
    public LowPassDataView LowPass { get; private set; }
    public CompressorDataView Compressor { get; private set; }

    /// <summary>
    /// Ignores anything that is not a controlROValue echo with exactly one argument that parses as
    /// an integer. Otherwise the offset is compared with the ducker input meter, ducker key meter
    /// and compressor region offsets in that order, and only the first match receives the data.
    /// </summary>
    private void Handle(HmiMessage info) 
    {
      if(info.CommandEcho != "controlROValue") return;
      if(info.NumberOfArguments != 1) return;
      if(string.IsNullOrEmpty(info.FirstArgument)) return;

      int offset = 0;
      if(!int.TryParse(info.FirstArgument, out offset)) return;

      if(offset == Ducker.InputMeterOffset){
        this.Ducker.SetInputMeter(info.Data.ToInt());
        return;
      }

      if(offset == Ducker.KeyMeterOffset){
        this.Ducker.SetKeyMeter(info.Data.ToInt());
        return;
      }

      if(offset == this.Compressor.RegionOffset){
        this.Compressor.SetRegion(info.Data.ToInt());
        return;
      }
    }

    private TriStateEnum GetGainState(int valueToConvert)
    {
        var value = Cruncher.GetInstance().UncrunchGain(valueToConvert) + MeterOffset;
        if (-32 >= value) return TriStateEnum.Off;

        if (-7 >= value) return TriStateEnum.Green;

        // ReSharper disable ConvertIfStatementToReturnStatement
        if (-1 >= value) return TriStateEnum.Yellow;
        // ReSharper restore ConvertIfStatementToReturnStatement

        return TriStateEnum.Red;
    }

    private void SetPageName()
    {
        // For channel 3 this gives "Channel 3 Settings".
        PageName = string.Format("Channel {0} Settings", ChannelNumber);
    }

  }
}
