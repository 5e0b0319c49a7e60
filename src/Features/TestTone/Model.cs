/*
 * Binds frequency and gain view properties to the shared DspProcessor's SineGen. The constructor
 * seeds both through UpdateValue, which notifies views without running the setters. Later writes
 * to Value copy the number into SineGen and then call the matching Crunch method.
 */
using AmpMonitor.Device.DspElements;
using AmpMonitor.Infrastructure;
using AmpMonitor.Device;
   
namespace AmpMonitor.Features.TestTone
{
	public class Model
	{
		public Model()
		{
			Frequency = new ViewProperty<double>(SetFrequency);
			Gain = new ViewProperty<double>(SetGain);

			LoadValues();
		}

		public virtual ViewProperty<double> Frequency { get; private set; }
		public virtual ViewProperty<double> Gain { get; private set; }

		private void LoadValues()
		{
			var sineGen = DspProcessor.GetInstance().SineGen;
			Frequency.UpdateValue = sineGen.Freq;
			Gain.UpdateValue = sineGen.Gain;
		}

		private void SetFrequency()
		{			
			var sineGen = DspProcessor.GetInstance().SineGen;
			sineGen.Freq = Frequency.Value;
			sineGen.CrunchFrequency();
		}

		private void SetGain()
		{
			var sineGen = DspProcessor.GetInstance().SineGen;
			sineGen.Gain = Gain.Value;
			sineGen.CrunchGain();			
		}
	} 
}
