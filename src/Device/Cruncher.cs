/*
 * Converts user-facing audio settings (decibels, milliseconds, seconds, hertz, ratios) into
 * integers through CruncherEx.ToCobraNet, and turns such integers back into settings through
 * CruncherEx.FromCobraNet. It also loads an XML control map that records, per device path, where
 * each coefficient sits. One shared instance comes from GetInstance, and its constructor fills the
 * static configuration that the Find lookups then search. Most Cruncher methods compute a floating
 * value and pass it to ToCobraNet with a bit count; the matching Uncrunch method uses the same
 * count and inverts the formula. Time constants assume 48000 samples per second in 16-sample
 * blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.IO;
namespace AmpMonitor.Device {
	public class Cruncher {
		/// <summary>
		/// Public index values for the control arguments; fields without an initializer hold 0. The
		/// switch statements below use their own local constants, which shadow these fields inside
		/// each method.
		/// </summary>
		public readonly int ALLPASS_FILTER_2ND_FREQ;
		public readonly int ALLPASS_FILTER_2ND_Q = 1;
		public readonly int A_1;
		public readonly int A_2 = 1;
		public readonly int BUTTERWORTH_ORDER_24db = 4;
		public readonly int B_1 = 2;
		public readonly int B_2 = 3;
		public readonly int CRUNCHER_OK = 1;
		public readonly int C_1 = 4;
		public readonly int C_2 = 5;
		public readonly int C_ATTACK;
		public readonly int C_BYPASS = 3;
		public readonly int C_RATIO = 4;
		public readonly int C_RELEASE = 1;
		public readonly int C_THRESHOLD = 2;
		public readonly int DELAY_BYPASS = 2;
		public readonly int DELAY_DELAY = 1;
		public readonly int DELAY_GAIN;
		public readonly int DELAY_UNIT_FEET = 3;
		public readonly int DELAY_UNIT_METERS = 2;
		public readonly int DELAY_UNIT_MSECONDS;
		public readonly int DELAY_UNIT_SAMPLES = 1;
		public readonly int DUCKER_ATTACK = 2;
		public readonly int DUCKER_BYPASS = 5;
		public readonly int DUCKER_DEPTH = 1;
		public readonly int DUCKER_HOLDTIME = 4;
		public readonly int DUCKER_RELEASE = 3;
		public readonly int DUCKER_THRESHOLD;
		public readonly int GATE_ZERO_CROSS_BYPASS = 3;
		public readonly int GATE_ZERO_CROSS_DEPTH = 1;
		public readonly int GATE_ZERO_CROSS_HOLDTIME = 2;
		public readonly int GATE_ZERO_CROSS_THRESHOLD;
		public readonly int HARD_LIMITER_ATTACK = 1;
		public readonly int HARD_LIMITER_BYPASS = 3;
		public readonly int HARD_LIMITER_RELEASE = 2;
		public readonly int HARD_LIMITER_THRESHOLD;
		public readonly int HIGH_SHELF_A = 1;
		public readonly int HIGH_SHELF_GAIN;
		public readonly int K = 6;
		public readonly int LOW_SHELF_A = 1;
		public readonly int LOW_SHELF_GAIN;
		public readonly int METER_HOLD_TIME = 2;
		public readonly int METER_PEAK_DECAY = 1;
		public readonly int METER_RMS_RESPONSE_TIME;
		public readonly int PARA_EQ_A;
		public readonly int PARA_EQ_B = 1;
		public readonly int PARA_EQ_BW = 4;
		public readonly int PARA_EQ_FREQ = 3;
		public readonly int PARA_EQ_G = 2;
		public readonly int QUADRATURE_FREQ;
		public readonly int QUADRATURE_LEVEL = 1;
		public readonly int SIGNAL_DETECTOR_HOLDTIME;
		public readonly int SIGNAL_DETECTOR_THRESHOLD = 1;
		public readonly int SINEWAVE_FREQ = 1;
		public readonly int SINEWAVE_GAIN;
		/// <summary>
		/// 48000 / 16 gives 3000 blocks per second, the same value as BlockRate, which most time
		/// conversions use directly.
		/// </summary>
		private const int SampleRate = 48000;
		private const int BlockSize = 16;
		/// <summary>
		/// In seconds: 0.075 * 3000 = 225 blocks, the time constant used by the ramp values of the
		/// leveler methods.
		/// </summary>
		private const double RampTime = 0.075;
		private const double ClipHoldTime = 1;
		private const double TwoPi = 2*Math.PI;
		private const double BlockRate = 3000.0;

		/// <summary>
		/// 20 + 10·log10(2) + 20·log10(16) ≈ 20 + 3.01 + 24.08 ≈ 47.09 dB. Every level conversion
		/// subtracts this before going to linear and adds it back after returning to decibels.
		/// </summary>
		private static readonly double HeadRoom = 20 + 10 * Math.Log10( 2 ) + 20 * Math.Log10( 16 );

		private static Cruncher mInstance;
		/// <summary>
		/// The lock on the type object makes concurrent first calls build a single instance; later
		/// calls still enter the lock before returning it.
		/// </summary>
		public static Cruncher GetInstance() {
			lock( typeof( Cruncher ) ) {
				if( mInstance == null ) {
					mInstance = new Cruncher();
				}
			}

			return mInstance;
		}
		/// <summary>
		/// Construction loads the control map from the application base directory, so GetInstance
		/// returns an instance whose lookups have data only if that file existed.
		/// </summary>
		private Cruncher() {
			LoadXmlFile( "MTS_AMP_DSP.xml" );
		}

		/// <summary>
		/// Static, so every instance and the static lookup helper share the configuration loaded
		/// last.
		/// </summary>
		private static DspConfigInfo mConfig;
		/// <summary>
		/// A missing file returns silently and leaves mConfig as it was. A missing element or
		/// attribute makes the .Value access throw a NullReferenceException, and a non-numeric
		/// start or length makes int.Parse throw a FormatException. Because those attributes are
		/// read before mConfig is touched, failures there leave the old configuration in place.
		/// </summary>
		public void LoadXmlFile( string fileName ) {
			var filePath = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, fileName );
			if( !File.Exists( filePath ) ) {
				return;
			}

			// Whitespace-only nodes are dropped. With XmlResolver set to null, a DTD is parsed but
			// nothing outside the file is fetched.
			var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null, IgnoreWhitespace = true };
			XDocument doc;
			using( var reader = XmlReader.Create( filePath, settings ) ) {
				doc = XDocument.Load( reader );
			}

			var root = doc.Element( "dsp_conductor_control_map" );
			var info = root.Element( "info" );

			var sig = info.Element( "signature" ).Attribute( "value" ).Value;
			var prj = info.Element( "project_name" ).Attribute( "value" ).Value;
			var time = info.Element( "date_time" ).Attribute( "value" ).Value;

			var cisStart = info.Element( "control_image" ).Attribute( "start" ).Value;
			var cisLength = info.Element( "control_image" ).Attribute ( "length" ).Value;

			// A new device list replaces the old one, so reloading never merges with an earlier
			// map.
			mConfig.Devices = new List<DspConfigDevice> ();
			mConfig.Signature = sig;
			mConfig.ProjectName = prj;
			mConfig.date_time = time;
			mConfig.CtlImageStart = int.Parse ( cisStart );
			mConfig.CtlImageLength = int.Parse ( cisLength );

			var devices = root.Element( "devices" ).Elements ( "device" );
			// Devices and their coefficients keep document order, and every attribute is kept as
			// the raw string. Offset, mode and fract_bits are not parsed.
			foreach( var device in devices ) {
				var _id = device.Attribute( "id" ).Value;
				var _title = device.Attribute( "title" ).Value;
				var _type = device.Attribute( "type" ).Value;
				var _path = device.Attribute( "path" ).Value;

				DspConfigDevice dev;
				dev.Coefficients = new List<DspConfigCoefficient> ();
				dev.ID = _id;
				dev.Title = _title;
				dev.type = _type;
				dev.path = _path;

				var coeffs = device.Elements ( "coefficient" );
				foreach( var coeff in coeffs ) {
					var _name = coeff.Attribute ( "name" ).Value;
					var _offset = coeff.Attribute ( "offset" ).Value;
					var _mode = coeff.Attribute ( "mode" ).Value;
					var _signed = coeff.Attribute ( "signed" ).Value;
					var _fractbits = coeff.Attribute ( "fract_bits" ).Value;
					var _oid = coeff.Attribute ( "oid" ).Value;

					DspConfigCoefficient coef;
					coef.Name = _name;
					coef.Offset = _offset;
					coef.Mode = _mode;
					coef.Signed = _signed;
					coef.FractBits = _fractbits;
					coef.Oid = _oid;

					dev.Coefficients.Add ( coef );
				}

				mConfig.Devices.Add ( dev );
			}
		}

		public DspConfigInfo CruncherGetConfigInfo() {
			return ( mConfig );
		}

		/// <summary>
		/// Matches the device by its path attribute, not its id. First throws
		/// InvalidOperationException when no device or no coefficient matches, and the first match
		/// wins when names repeat.
		/// </summary>
		private static DspConfigCoefficient GetDeviceCoefficient( string deviceName, string coefficientName ) {
			var device = mConfig.Devices.Where( x => x.path == deviceName ).First ();
			var coefficient = device.Coefficients.Where ( x => x.Name == coefficientName ).First ();

			return ( coefficient );
		}

		/// <summary>
		/// Each Find method performs the same double lookup and returns one string field unchanged.
		/// </summary>
		public string CruncherFindDeviceParameterOid( string deviceName, string coefficientName ) {
			var coefficient = GetDeviceCoefficient ( deviceName, coefficientName );

			return ( coefficient.Oid );
		}

		public string CruncherFindDeviceParameterOffset( string deviceName, string coefficientName ) {
			var coefficient = GetDeviceCoefficient ( deviceName, coefficientName );

			return ( coefficient.Offset );
		}

		public string CruncherFindDeviceParameterMode( string deviceName, string coefficientName ) {
			var coefficient = GetDeviceCoefficient ( deviceName, coefficientName );

			return ( coefficient.Mode );
		}

		#region Crunchers
		/// <summary>
		/// Converts a time in milliseconds to a one-pole smoothing coefficient per block.
		/// </summary>
		private static double CompressorAttackToCobraNet( double attackValue, int sampleRateValue ) {
			// 48000 / 16 is evaluated in integers, which gives exactly 3000 before widening to
			// double.
			double blocksPerSecond = sampleRateValue / BlockSize;

			// For 10 ms: 10 / 1000 * 3000 = 30 blocks, and 1 − e^(−1/30) ≈ 0.0328. Longer times
			// give smaller coefficients that stay between 0 and 1.
			return 1 - Math.Exp( -1 / ( attackValue / 1000 * blocksPerSecond ) );
		}

		private static double CompressorReleaseToCobraNet( double releaseValue, int sampleRateValue ) {
			int blocksPerSecond = sampleRateValue / BlockSize;

			return 1 - Math.Exp( -1 / ( releaseValue / 1000 * blocksPerSecond ) );
		}

		/// <summary>
		/// A ratio of 4 gives −0.75 and a ratio of 1 gives 0.
		/// </summary>
		private static double CompressorRatioToCobraNet( double ratioValue ) {
			return ( 1 / ratioValue - 1 );
		}

		/// <summary>
		/// An unknown control returns 0. Bypass is truncated to an int without going through
		/// ToCobraNet, and threshold is passed through as given with 23.
		/// </summary>
		public int CruncherCompressor( int control, double value ) {
			int returnValue = 0;
			const int C_ATTACK = 0;
			const int C_RELEASE = 1;
			const int C_THRESHOLD = 2;
			const int C_BYPASS = 3;
			const int C_RATIO = 4;
			switch( control ) {
				case C_ATTACK:
					returnValue = CruncherEx.ToCobraNet( CompressorAttackToCobraNet( value, SampleRate ), 31 );
					break;
				case C_RELEASE:
					returnValue = CruncherEx.ToCobraNet( CompressorReleaseToCobraNet( value, SampleRate ), 31 );
					break;
				case C_THRESHOLD:
					returnValue = CruncherEx.ToCobraNet( value, 23 );
					break;
				case C_BYPASS:
					returnValue = ( int )( value );
					break;
				case C_RATIO:
					returnValue = CruncherEx.ToCobraNet( CompressorRatioToCobraNet( value ), 31 );
					break;
				default:
					break;
			}

			return ( returnValue );
		}

		/// <summary>
		/// Decibels to linear gain with 29: 0 dB → 1.0, and 6 dB → about 1.995.
		/// </summary>
		public int CruncherGain( double value ) {
			return ( CruncherEx.ToCobraNet( Math.Pow( 10, value / 20 ), 29 ) );
		}

		/// <summary>
		/// 20 dB gives −10^0 / 16 = −0.0625. The same formula appears in the gain case of
		/// CruncherSineWaveGenerator.
		/// </summary>
		public int CruncherSineGain( double value ) {
			return ( CruncherEx.ToCobraNet( -Math.Pow( 10, ( value - 20 ) / 20 ) / 16, 31 ) );
		}

		/// <summary>
		/// A decoded 0 makes Log10 return negative infinity, which is reported as 0 dB. Results are
		/// rounded to 0.1 dB.
		/// </summary>
		public double UncrunchGain( int value ) {
			double returnValue = Math.Round( Math.Log10( CruncherEx.FromCobraNet( value, 29 ) ) * 20, 1 );
			return ( ( ( double.IsInfinity( returnValue ) ) ? 0 : returnValue ) );
		}

		#endregion

		#region Para Eq
		/// <summary>
		/// The bandwidth is in octaves. With a = 2^(N/2), the next line forms a / (a² − 1) =
		/// 2^(N/2) / (2^N − 1); for 1 octave that is 1.414 / 1 ≈ 1.414.
		/// </summary>
		private static double ParametricAmplitudeToCobraNet( double frequencyValue, double bandWidthValue, double decibleValue ) {
			double w0 = TwoPi * frequencyValue / SampleRate;
			double sinW0 = Math.Sin( w0 );
			double cosW0 = Math.Cos( w0 );
			double rawdb = Math.Pow( 10.0, decibleValue / 20 );
			double alpha = Math.Pow( 2.0, ( bandWidthValue / 2.0 ) );
			alpha = alpha / ( ( alpha * alpha ) - 1.0 );
			// Scales w0 by √(1 + 1/(4Q²)) − 1/(2Q), a factor below 1 for any positive Q. alpha is
			// then rebuilt from that offset frequency.
			double w = w0 * ( Math.Sqrt( ( 4.0 * alpha * alpha ) + 1.0 ) - 1.0 ) / ( alpha + alpha );
			alpha = Math.Sin( w ) * sinW0 / ( 2.0 * ( Math.Cos( w ) - cosW0 ) );
			// Only cuts are scaled, by their linear gain (below 1). Boosts keep the unscaled
			// alpha.
			if( decibleValue < 0 ) {
				alpha *= rawdb;
			}

			// Returns (2α − sin w0) / (2α + sin w0), which stays between −1 and 1 for positive
			// alpha and sin w0.
			return ( ( 2.0 * alpha - sinW0 ) / ( 2.0 * alpha + sinW0 ) );
		}

		/// <summary>
		/// Inverts ParametricBandwidthToCobraNet to the nearest hertz. cos(2π·1000/48000) ≈ 0.99144
		/// comes back as 1000 Hz.
		/// </summary>
		private static double ParametricAmplitudeFromCobraNet( double cobraNetValue ) {
			return Math.Round( Math.Acos( cobraNetValue ) * SampleRate / TwoPi, 0 );
		}

		/// <summary>
		/// Returns cos(2π·f/48000). 1000 Hz gives about 0.99144.
		/// </summary>
		private static double ParametricBandwidthToCobraNet( double freq ) {
			return Math.Cos( TwoPi * freq / SampleRate );
		}

		/// <summary>
		/// Runs ParametricAmplitudeToCobraNet backwards. It first solves the returned ratio for
		/// alpha, then undoes the cut scaling, recovers the offset frequency w, and converts its
		/// ratio to w0 back into octaves.
		/// </summary>
		private static double ParametricBandWidthFromCobraNet( double frequencyValue, double amplitudeRawValue, double decibleValue ) {
			double rad = TwoPi * frequencyValue / SampleRate;
			double sinW0 = Math.Sin( rad );
			double rawdb = Math.Pow( 10.0, decibleValue / 20 );
			double cosW0 = Math.Cos( rad );
			// From r = (2α − s) / (2α + s) it follows that α = s·(1 + r) / (2·(1 − r)). This
			// divides by zero when r is 1.
			double alpha = ( ( amplitudeRawValue * sinW0 ) + sinW0 ) / ( 2 - ( 2 * ( amplitudeRawValue ) ) );

			if( decibleValue < 0 ) {
				alpha /= rawdb;
			}

			double beta = 2.0 * alpha;
			double acosw = Math.Acos( ( alpha * cosW0 * 2.0 ) / ( Math.Sqrt( Math.Pow( beta, 2 ) + Math.Pow( sinW0, 2 ) ) ) );
			double sinw = Math.Atan( sinW0 / beta );
			double w = acosw - sinw;
			double b = rad * w / ( ( rad * rad ) - ( w * w ) );
			double thet1 = Math.Sqrt( 1 + ( 4 * b * b ) );
			double sqrt = ( 1 + thet1 ) / ( 2 * b );
			double octive = 2 * ( Math.Log( sqrt ) / Math.Log( 2 ) );
			// The result is capped at 3 octaves and rounded to 0.1.
			double returnValue = ( octive > 3.0 ) ? 3.0 : octive;
			return ( Math.Round( returnValue, 1 ) );
		}
		private static double VoltageToDecible( double voltageValue ) {
			double returnValue = Math.Round( Math.Log10( voltageValue ) * 20, 1 );
			return ( ( ( double.IsInfinity( returnValue ) ) ? 0 : returnValue ) );
		}
		private static double DecibleToVoltage( double decibleValue ) {
			return ( Math.Pow( 10, decibleValue / 20 ) );
		}

		/// <summary>
		/// Control 0 encodes the bandwidth-dependent coefficient, 1 the cosine of the centre
		/// frequency, and 2 the linear gain with 29. Other values return 0.
		/// </summary>
		public int CruncherParaEq( int control, double bandwidth, double freq, double gain ) {
			const int PARA_EQ_A = 0;
			const int PARA_EQ_FREQ = 1;
			const int PARA_EQ_G = 2;

			int returnValue = 0;
			switch( control ) {
				case PARA_EQ_A:
					returnValue = CruncherEx.ToCobraNet( ParametricAmplitudeToCobraNet( freq, bandwidth, gain ), 31 );
					break;
				case PARA_EQ_FREQ:
					returnValue = CruncherEx.ToCobraNet( ParametricBandwidthToCobraNet( freq ), 31 );
					break;
				case PARA_EQ_G:
					returnValue = CruncherEx.ToCobraNet( DecibleToVoltage( gain ), 29 );
					break;
				default:
					break;
			}
			return ( returnValue );
		}

		/// <summary>
		/// Reads raw values from the same argument slots that CruncherParaEq filled. Control 0
		/// recovers hertz from the bandwidth slot, and control 2 recovers decibels rounded to 0.01.
		/// </summary>
		public double UncrunchParaEq( int control, double bandwidth, double freq, double gain ) {
			const int PARA_EQ_BW = 0;
			const int PARA_EQ_FREQ = 1;
			const int PARA_EQ_G = 2;

			double returnValue = 0;
			switch( control ) {
				case PARA_EQ_BW:
					returnValue = ParametricAmplitudeFromCobraNet( ( CruncherEx.FromCobraNet( bandwidth, 31 ) ) );
					break;
				case PARA_EQ_FREQ:
					// ParametricBandWidthFromCobraNet is called with the frequency recovered from
					// the bandwidth slot first and the raw value of the freq slot second. That
					// follows the parameter order of ParametricBandWidthFromCobraNet's signature,
					// not the local variable names.
					double _fre = CruncherEx.FromCobraNet( freq, 31 );
					double _amp = ParametricAmplitudeFromCobraNet( CruncherEx.FromCobraNet( bandwidth, 31 ) );
					returnValue = ParametricBandWidthFromCobraNet( _amp, _fre, gain );
					break;
				case PARA_EQ_G:
					returnValue = Math.Round( VoltageToDecible( CruncherEx.FromCobraNet( gain, 29 ) ), 2 );
					break;
				default:
					break;
			}
			
			return ( returnValue );
		}
		#endregion

		#region Sinewave Generator
		public int CruncherSineWaveGenerator( int control, double value ) {
			double returnValue = 0;
			const int SINEWAVE_GAIN = 0;
			const int SINEWAVE_FREQ = 1;
			switch( control ) {
				case SINEWAVE_GAIN:
					// 20 dB gives −0.0625, and every 20 dB more multiplies the value by 10. Both
					// cases go through ToCobraNet with 31, and an unknown control encodes 0.
					returnValue = -Math.Pow( 10, ( value - 20 ) / 20 ) / 16;
					break;
				case SINEWAVE_FREQ:
					// 1000 Hz gives 2000 / 48000 ≈ 0.04167, a frequency expressed as a fraction of
					// half the sample rate.
					returnValue = 2 * value / SampleRate;
					break;
				default:
					break;
			}
			
			return ( CruncherEx.ToCobraNet( returnValue, 31 ) );
		}

		public double UncrunchSineWaveGenerator( int control, double value ) {
			double returnValue = 0;
			const int SINEWAVE_GAIN = 0;
			const int SINEWAVE_FREQ = 1;
			switch( control ) {
				case SINEWAVE_GAIN:
					// Undoes the sign, the /16 and the −20 dB offset. A decoded 0 is not guarded
					// here and gives negative infinity.
					returnValue = Math.Round( Math.Log10( -CruncherEx.FromCobraNet( value, 31 ) * 16 ) * 20 + 20, 1 );
					break;
				case SINEWAVE_FREQ:
					// Multiplies by 24000 and rounds to whole hertz.
					returnValue = Math.Round( CruncherEx.FromCobraNet( value, 31 ) * SampleRate / 2, 0 );
					break;
				default:
					break;
			}
			
			return ( returnValue );
		}
		#endregion

		#region Ducker
		/// <summary>
		/// Depth and threshold pass through with 23. Attack and release use the same per-block
		/// coefficient as the compressor, and bypass uses 0.
		/// </summary>
		public int CruncherDucker( int control, double value ) {
			int returnValue = 0;
			const int DUCKER_DEPTH = 0;
			const int DUCKER_THRESHOLD = 1;
			const int DUCKER_ATTACK = 2;
			const int DUCKER_RELEASE = 3;
			const int DUCKER_HOLDTIME = 4;
			const int DUCKER_BYPASS = 5;
			switch( control ) {
				case DUCKER_DEPTH:
				case DUCKER_THRESHOLD:
					returnValue = CruncherEx.ToCobraNet( value, 23 );
					break;
				case DUCKER_ATTACK:
					returnValue = CruncherEx.ToCobraNet( 1 - Math.Exp( -1 / ( value / 1000 * BlockRate ) ), 31 );
					break;
				case DUCKER_RELEASE:
					returnValue = CruncherEx.ToCobraNet( 1 - Math.Exp( -1 / ( value / 1000 * BlockRate ) ), 31 );
					break;
				case DUCKER_HOLDTIME:
					// Milliseconds to a block count: 100 ms → 100 / 1000 * 3000 = 300.
					returnValue = CruncherEx.ToCobraNet( value / 1000 * BlockRate, 0 );
					break;
				case DUCKER_BYPASS:
					returnValue = CruncherEx.ToCobraNet( value, 0 );
					break;
				default:
					break;
			}
			return ( returnValue );
		}

		public double UncrunchDucker( int control, double value ) {
			double returnValue = 0;
			const int DUCKER_DEPTH = 0;
			const int DUCKER_THRESHOLD = 1;
			const int DUCKER_ATTACK = 2;
			const int DUCKER_RELEASE = 3;
			const int DUCKER_HOLDTIME = 4;
			const int DUCKER_BYPASS = 5;
			switch( control ) {
				case DUCKER_DEPTH:
				case DUCKER_THRESHOLD:
					returnValue = CruncherEx.FromCobraNet( value, 23 );
					break;
				case DUCKER_ATTACK:
					// The inverse of the attack formula: for c = 1 − e^(−1/(3t)), −1 / ln(1 − c) =
					// 3t, and 3t / 3000 * 1000 gives t back in ms. The result is rounded to 0.1.
					returnValue = Math.Round( ( -1 / Math.Log( 1 - CruncherEx.FromCobraNet( value, 31 ) ) / BlockRate * 1000 ), 1 );
					break;
				case DUCKER_RELEASE:
					returnValue = Math.Round( ( -1 / Math.Log( 1 - CruncherEx.FromCobraNet( value, 31 ) ) / BlockRate * 1000 ), 1 );
					break;
				case DUCKER_HOLDTIME:
					// The raw value is scaled from blocks to milliseconds before FromCobraNet with
					// 0, which is the reverse of the order used by CruncherDucker.
					returnValue = CruncherEx.FromCobraNet( value / BlockRate * 1000, 0 );
					break;
				case DUCKER_BYPASS:
					returnValue = CruncherEx.FromCobraNet( value, 0 );
					break;
				default:
					break;
			}
			
			return ( returnValue );
		}
		#endregion

		/// <summary>
		/// Rebuilds the whole filter design on every call and returns one entry. Control A_n reads
		/// row 0 (a1), B_n row 1 (a2), and C_n row 2 (b0), each of section n. GAIN reads row 3 of
		/// column 0, and other controls return 0.
		/// </summary>
		public int CruncherHpLpFilter( int control, int order, double freq, double gain, bool highPass, bool bypass ) {
			const int A_1 = 0;
			const int A_2 = 1;
			const int B_1 = 2;
			const int B_2 = 3;
			const int C_1 = 4;
			const int C_2 = 5;
			const int GAIN = 6;
			int returnValue = 0;
			// The _2 controls read column 1, which exists only when Calculate produced at least
			// two columns.
			double[,] values = Calculate( new BandPassSettings( freq, gain, highPass, order, bypass ) );
			switch( control ) {
				case A_1:
					returnValue = CruncherEx.ToCobraNet( values[0, 0], 31 );
					break;
				case A_2:
					returnValue = CruncherEx.ToCobraNet( values[0, 1], 31 );
					break;
				case B_1:
					returnValue = CruncherEx.ToCobraNet( values[1, 0], 31 );
					break;
				case B_2:
					returnValue = CruncherEx.ToCobraNet( values[1, 1], 31 );
					break;
				case C_1:
					returnValue = CruncherEx.ToCobraNet( values[2, 0], 0 );
					break;
				case C_2:
					returnValue = CruncherEx.ToCobraNet( values[2, 1], 0 );
					break;
				case GAIN:
					returnValue = CruncherEx.ToCobraNet( values[3, 0], 30 );
					break;
				default:
					break;
			}
			return ( returnValue );
		}

		/// <summary>
		/// Converts the auto-mixer settings. Levels have HeadRoom subtracted before going to
		/// linear, and times become per-block coefficients or block counts.
		/// </summary>
		public CrunchedMal CrunchMixerAutoLinker( UncrunchedMal request ) {
			CrunchedMal response = new CrunchedMal();

			// A −40 dB threshold gives 10^((−40 − 47.09) / 20) ≈ 4.4e-5. The squared version on
			// the next step divides by 10 instead of 20, so it equals this value squared.
			response.MicThresholdDSP = Math.Pow ( 10.0, ( request.MicThreshold - HeadRoom ) / 20.0 );
			response.MicThresholdDSP = CruncherEx.ToCobraNet ( response.MicThresholdDSP, 31 );

			response.MicThresholdSquaredDSP = Math.Pow ( 10.0, ( request.MicThreshold - HeadRoom ) / 10.0 );
			response.MicThresholdSquaredDSP = CruncherEx.ToCobraNet ( response.MicThresholdSquaredDSP, 31 );

			response.NoiseGainDSP = Math.Pow ( 10, request.BackgroundIntGain / 20 );
			response.NoiseGainDSP = CruncherEx.ToCobraNet ( response.NoiseGainDSP, 23 );

			// A fixed one-block constant, 1 − e^(−1/3000) ≈ 3.3e-4, which no request field
			// affects.
			response.PeakTimeConstantDSP = ( 1 - Math.Exp ( -( 1 / ( 1 * BlockRate ) ) ) );
			response.PeakTimeConstantDSP = CruncherEx.ToCobraNet ( response.PeakTimeConstantDSP, 31 );

			// The loops run over the request's lengths, so the response arrays must be at least as
			// long.
			for( int i = 0; i < request.Bypass.Count (); i++ ) {
				response.BypassDSP [i] = request.Bypass [i];
			}

			for( int i = 0; i < request.PriorityArray.Count (); i++ ) {
				response.PriorityArrayDSP [i] = request.PriorityArray [i];
			}

			// Seconds to blocks with no ToCobraNet step: 0.5 s → 1500.
			response.GateHoldTimeDSP = request.GateHoldTime * BlockRate;

			response.MaxOpenDSP = request.MaxOpen;
			response.LastMicOnDSP = request.LastMicOn;

			// Decibels expressed in units of 20·log10(2) ≈ 6.02 dB: a 3 dB step gives about 0.498.
			double step = request.NomAttenuationStep / ( 20 * Math.Log10 ( 2 ) );
			response.GainStepDSP = CruncherEx.ToCobraNet ( step, 31 );

			response.MicResponseTimeDSP = 1 - Math.Exp ( -( 1 / ( request.NomResponseTime * BlockRate ) ) );
			response.MicResponseTimeDSP = CruncherEx.ToCobraNet ( response.MicResponseTimeDSP, 31 );

			// e^(−1/225) ≈ 0.99556, which matches RampTime in blocks. It is stored as the decay
			// factor, not as one minus it.
			response.RampDSP = Math.Exp ( -( 1 / 225.0 ) );
			response.RampDSP = CruncherEx.ToCobraNet ( response.RampDSP, 31 );

			response.GateDepthDSP = Math.Pow ( 10, request.GateDepth / 20 );
			response.GateDepthDSP = CruncherEx.ToCobraNet ( response.GateDepthDSP, 31 );

			return ( response );
		}

		/// <summary>
		/// Converts the values read back from the mixer into display units. Open, NOM and priority
		/// values are copied unchanged.
		/// </summary>
		public UncrunchedMal UncrunchMixerAutoLinker( CrunchedMal request ) {
			UncrunchedMal response = new UncrunchedMal ();

			for( int index = 0; index < request.OpenDSP.Count (); index++ ) {
				response.Open [ index ] = request.OpenDSP [ index ];
			}

			response.Nom = request.NomDSP;

			response.Priority = request.Priority;

			// Floors the noise value at 1e-12 so that Log10 stays finite. This changes the request
			// object passed in.
			if( request.NoiseDSP < 0.000000000001 ) {
				request.NoiseDSP = 0.000000000001;
			}

			// Divides by 2^31 before converting the power to decibels. At the floor this gives
			// about −120 − 93.3 + 47.09 ≈ −166.2 dB.
			response.BackgroundLevel = 10 * Math.Log10( request.NoiseDSP * 1.0 / 2147483648.0 ) + HeadRoom;

			// A zero NomGainIndDSP reports 0 dB; otherwise the mic gain is the NOM gain indicator
			// in dB.
			response.MicGain = ( request.NomGainIndDSP != 0 ) ? 20 * Math.Log10 ( CruncherEx.FromCobraNet ( request.NomGainIndDSP, 23 ) ) : 0;

			// The inverse of the amplitude threshold in CrunchMixerAutoLinker. The squared
			// threshold is not read back.
			response.MicThreshold = Math.Log10 ( CruncherEx.FromCobraNet ( request.MicThresholdDSP, 31 ) ) * 20 + HeadRoom;

			response.BackgroundIntGain = Math.Log10 ( CruncherEx.FromCobraNet ( request.NoiseGainDSP, 23 ) ) * 20;

			for( int index = 0; index < request.BypassDSP.Count (); index++ ) {
				response.Bypass [index] = request.BypassDSP [index];
			}

			for( int index = 0; index < request.PriorityArrayDSP.Count (); index++ ) {
				response.PriorityArray [ index ] = request.PriorityArrayDSP [index];
			}

			response.GateHoldTime = request.GateHoldTimeDSP / BlockRate;
			response.MaxOpen = request.MaxOpenDSP;
			response.LastMicOn = request.LastMicOnDSP;

			// Multiplies back by 6.02 dB per unit, undoing the step conversion.
			response.NomAttenuationStep = CruncherEx.FromCobraNet ( request.GainStepDSP, 31 ) * ( Math.Log10 ( 2 ) * 20 );
			// The inverse of 1 − e^(−1/(t·3000)), giving seconds.
			response.NomResponseTime = -1 / ( Math.Log ( 1 - CruncherEx.FromCobraNet ( request.MicResponseTimeDSP, 31 ) ) * BlockRate );
			response.GateDepth = Math.Log10 ( CruncherEx.FromCobraNet ( request.GateDepthDSP, 31 ) ) * 20;

			return ( response );
		}

		public CrunchedFir CrunchFirFilter( UncrunchedFir request ) {
			CrunchedFir response = new CrunchedFir ();
			// The hold count is always 3000, one second of blocks, whatever the request holds, and
			// it is not passed through ToCobraNet.
			response.HoldCount = BlockRate;

			// The response Taps collection must hold at least as many entries as the request.
			for( int index = 0; index < request.Taps.Count (); index++ ) {
				response.Taps [ index ] = CruncherEx.ToCobraNet ( request.Taps [ index ], 31 );
			}

			return ( response );
		}

		/// <summary>
		/// Decodes the hold count with 0 and each tap with 31, and copies the clip flag unchanged.
		/// </summary>
		public UncrunchedFir UncrunchFirFilter( CrunchedFir request ) {
			UncrunchedFir response = new UncrunchedFir ();
			response.HoldCount = CruncherEx.FromCobraNet ( request.HoldCount, 0 );

			for( int index = 0; index < request.Taps.Count (); index++ ) {
				response.Taps [index] = CruncherEx.FromCobraNet ( request.Taps [index], 31 );
			}

			response.Clip = request.Clip;

			return ( response );
		}

		/// <summary>
		/// Ramp ≈ 1 − e^(−1/225) ≈ 0.00443. The threshold is a power ratio (/10). Target and max
		/// gain are in units of 3.01 dB with 26. GainStep is the decibels per block for a 20 dB
		/// change over ResponseTime, in 6.02 dB units: 1 s → 20 / 3000 / 6.02 ≈ 0.00111.
		/// </summary>
		public CrunchedAgc CrunchGainAutomatic( UncrunchedAgc request ) {
			CrunchedAgc response = new CrunchedAgc () {
				Ramp = CruncherEx.ToCobraNet ( 1 - Math.Exp ( -1 / ( RampTime * BlockRate ) ), 31 ),
				ThresholdDsp = CruncherEx.ToCobraNet ( Math.Pow ( 10, ( request.SideThreshold - HeadRoom ) / 10 ), 31 ),
				TargetLevelDsp = CruncherEx.ToCobraNet ( ( request.TargetLevel - HeadRoom ) / ( 10 * Math.Log10 ( 2 ) ), 26 ),
				RecoveryTimeDsp = CruncherEx.ToCobraNet ( 1 - Math.Exp ( -1 / ( request.RecoveryTime * BlockRate ) ), 31 ),
				RecoveryDsp = request.RecoveryEnable,
				MaxGainDsp = CruncherEx.ToCobraNet ( request.MaxGain / ( 10 * Math.Log10 ( 2 ) ), 26 ),
				GainStepDsp = CruncherEx.ToCobraNet ( ( 20 / request.ResponseTime / BlockRate ) / ( 20 * Math.Log10 ( 2 ) ), 26 ),
				BypassDsp = request.Bypass
			};
			return ( response );
		}
		/// <summary>
		/// GainDsp is decoded with 0 and divided by 2^27 before taking decibels. A value that is
		/// not positive shows −100 instead of a Log10 error. The other fields invert the formulas
		/// of CrunchGainAutomatic.
		/// </summary>
		public UncrunchedAgc UncrunchGainAutomatic( CrunchedAgc request ) {
			UncrunchedAgc response = new UncrunchedAgc () {
				Bypass = request.BypassDsp,
				GainMeter = ( CruncherEx.FromCobraNet ( request.GainDsp, 0 ) > 0 ) ? 20 * Math.Log10 ( CruncherEx.FromCobraNet ( request.GainDsp, 0 ) * 1.0 / ( Math.Pow ( 2.0, 27 ) ) ) : -100,
				MaxGain = CruncherEx.FromCobraNet ( request.MaxGainDsp, 26 ) * ( 10 * Math.Log10 ( 2 ) ),
				NowSensing = request.SensingDsp,
				RecoveryEnable = request.RecoveryDsp,
				RecoveryTime = -1 / ( Math.Log ( 1 - CruncherEx.FromCobraNet ( request.RecoveryTimeDsp, 31 ) ) * BlockRate ),
				ResponseTime = 1 / ( CruncherEx.FromCobraNet ( request.GainStepDsp, 26 ) * 20 * Math.Log10 ( 2 ) ) * ( 20 / BlockRate ),
				SideThreshold = Math.Log10 ( CruncherEx.FromCobraNet ( request.ThresholdDsp, 31 ) ) * 10 + HeadRoom,
				TargetLevel = CruncherEx.FromCobraNet ( request.TargetLevelDsp, 26 ) * 10 * Math.Log10 ( 2 ) + HeadRoom
			};
			return ( response );
		}

		/// <summary>
		/// Produces plain doubles without ToCobraNet. Both coefficients come from r = tan(1 /
		/// (3000·T) / 2).
		/// </summary>
		public CrunchedRMS CrunchRMS( UncrunchedRMS request ) {
			CrunchedRMS response = new CrunchedRMS ();
			double r1 = Math.Tan ( 1 / ( BlockRate * request.RMSResponseTime ) / 2 );
			// Equals 2r / (1 + r). For a 0.3 s response, r ≈ 0.000556 and the coefficient is ≈
			// 0.00111.
			response.CoeffRMS = 1 - ( ( 1 - r1 ) / ( 1 + r1 ) );
			r1 = Math.Tan ( 1 / ( BlockRate * request.PeakDecayTime ) / 2 );
			// (1 − r) / (1 + r) is just below 1, so it works as a per-block decay factor for the
			// peak.
			response.CoeffPeak = ( ( 1 - r1 ) / ( 1 + r1 ) );
			// Seconds to blocks, and it is not rounded.
			response.HoldCount = request.PeakHoldTime * BlockRate;
			response.InfinitePeakHold = request.InfinitePeakHold;

			return ( response );
		}

		public UncrunchedRMS UncrunchRMS( CrunchedRMS request ) {
			UncrunchedRMS response = new UncrunchedRMS ();
			// Solves c = 2r / (1 + r) for r = c / (2 − c). The next line then undoes the tangent
			// to recover the response time in seconds.
			double tempResetTime = request.CoeffRMS / ( 1 - request.CoeffRMS + 1 );
			response.RMSResponseTime = 1 / ( Math.Atan ( tempResetTime ) * BlockRate * 2 );
			response.PeakHoldTime = request.HoldCount / BlockRate;
			response.InfinitePeakHold = request.InfinitePeakHold;

			foreach( double ms in request.MS ) {
				// A reading of exactly −100 marks silence and maps to a power of 1e-12. Other
				// readings become power ratios after HeadRoom is removed.
				double newValue = ( ms == ( -100 ) ) ? 0.000000000001 : Math.Pow ( 10.0, ( ms - HeadRoom ) / 10.0 );
				response.RMS.Add ( newValue );
			}

			foreach( double ms in request.MSHold ) {
				double newValue = ( ms == ( -100 ) ) ? 0.000000000001 : Math.Pow ( 10.0, ( ms - HeadRoom ) / 10.0 );
				response.RMSHold.Add ( newValue );
			}

			foreach( double pk in request.PK ) {
				// Peaks are amplitudes, so they use /20 and the silence value 1e-6, whose square
				// matches the 1e-12 used for RMS.
				double newValue = ( pk == ( -100 ) ) ? 0.000001 : Math.Pow ( 10.0, ( pk - HeadRoom ) / 20.0 );
				response.Peak.Add ( newValue );
			}

			foreach( double pk in request.PKHold ) {
				double newValue = ( pk == ( -100 ) ) ? 0.000001 : Math.Pow ( 10.0, ( pk - HeadRoom ) / 20.0 );
				response.PeakHold.Add ( newValue );
			}

			return ( response );
		}

		/// <summary>
		/// Squaring the power ratio gives 10^((T − HeadRoom) / 5).
		/// </summary>
		public CrunchedGAPAmbientSenseLeveler CrunchGAPAmbientSenseLeveler( UncrunchedGAPAmbientSenseLeveler request ) {
			CrunchedGAPAmbientSenseLeveler response = new CrunchedGAPAmbientSenseLeveler ();

			response.GAPThresholdDSP = Math.Pow ( Math.Pow ( 10.0, ( request.GAPThreshold - HeadRoom ) / 10.0 ), 2.0 );
			response.GAPThresholdDSP = CruncherEx.ToCobraNet ( response.GAPThresholdDSP, 31 );
			response.SenseDelayTimeDSP = request.SenseDelayTime * BlockRate;
			response.SenseDelayTimeDSP = CruncherEx.ToCobraNet ( response.SenseDelayTimeDSP, 0 );
			response.AmbientThresholdDSP = CruncherEx.ToCobraNet ( request.AmbientThreshold, 23 );
			response.RatioDSP = CruncherEx.ToCobraNet ( request.Ratio, 26 );
			response.MaxGainDSP = CruncherEx.ToCobraNet ( request.MaxGain, 23 );
			// MinGain is capped at MaxGain before encoding, so a minimum above the maximum becomes
			// equal to it.
			response.MinGainDSP = ( request.MinGain > request.MaxGain ) ? request.MaxGain : request.MinGain;
			response.MinGainDSP = CruncherEx.ToCobraNet ( response.MinGainDSP, 23 );
			// Decibels per block for a 20 dB change: 2 s → 20 / 2 / 3000 ≈ 0.00333, with 23.
			response.ResponseTimeDSP = ( 20 / request.ResponseTime ) / BlockRate;
			response.ResponseTimeDSP = CruncherEx.ToCobraNet ( response.ResponseTimeDSP, 23 );
			response.BypassDSP = CruncherEx.ToCobraNet ( request.Bypass, 0 );
			response.RampDSP = ( 1 - Math.Exp ( -1 / ( RampTime * BlockRate ) ) );
			response.RampDSP = CruncherEx.ToCobraNet ( response.RampDSP, 31 );

			return ( response );
		}

		public UncrunchedGAPAmbientSenseLeveler UncrunchGAPAmbientSenseLeveler( CrunchedGAPAmbientSenseLeveler request ) {
			UncrunchedGAPAmbientSenseLeveler response = new UncrunchedGAPAmbientSenseLeveler ();

			response.GAPThreshold = CruncherEx.FromCobraNet ( request.GAPThresholdDSP, 31 );
			// Taking the square root before 10·log10 undoes the squaring in
			// CrunchGAPAmbientSenseLeveler and gives decibels with HeadRoom restored.
			response.GAPThreshold = Math.Log10 ( Math.Sqrt ( response.GAPThreshold ) ) * 10 + HeadRoom;
			response.SenseDelayTime = request.SenseDelayTimeDSP / BlockRate;
			response.SenseDelayTime = CruncherEx.FromCobraNet ( response.SenseDelayTime, 0 );
			response.AmbientThreshold = CruncherEx.FromCobraNet ( request.AmbientThresholdDSP, 23 );
			response.Ratio = CruncherEx.FromCobraNet ( request.RatioDSP, 26 );
			response.MaxGain = CruncherEx.FromCobraNet ( request.MaxGainDSP, 23 );
			response.Bypass = CruncherEx.FromCobraNet ( request.BypassDSP, 0 );
			response.MinGain = CruncherEx.FromCobraNet ( request.MinGainDSP, 23 );
			// Inverts the per-block rate back to seconds, dividing by zero when the decoded value
			// is 0.
			response.ResponseTime = 20 / ( CruncherEx.FromCobraNet ( request.ResponseTimeDSP, 23 ) * BlockRate );

			return ( response );
		}
		#region FIR Design Code
		/// <summary>
		/// Designs a Bi-Quad high pass and low pass filter coefficients
		/// from a given filter.
		/// </summary>
		/// <param name="settings"> contains the filter settings</param>
		/// <returns></returns>
		public double[,] Calculate( BandPassSettings settings ) {
			// One column per filter section, each section taking up to 2 orders: MaxOrder 4 gives
			// 2 columns and MaxOrder 5 gives 3.
			int channels = ( settings.MaxOrder + 1 ) / 2;
			double[,] sqrtFactors = new double[,] {
		        { 0, 0, 0, 0 },
		        { 1,0,0,0 },
		        { 1.7320508076,0,0,0 },
		        { 1.4470803599,0,0,0 },
		        { 1.9159489237,1.2414059301,0,0},
		        { 1.7745107195, 1.0911344114, 0, 0 },
		        { 1.9595631418, 1.6361402521, 0.9772172032, 0 },
		        { 1.8784433114, 1.5132682086, 0.8878963849, 0 },
		        { 1.9763194659, 1.7869614419, 1.4067624418, 0.8158806765 }

		    };
			double[,] qFactors = new double[,] {
		        { 0, 0,0,0 },
		        { 1,0,0,0 },
		        { 1.7320508076,0,0,0 },
		        { 2.5415414011 ,0,0,0 },
		        { 3.0232649388, 3.3893657927,0,0},
		        { 3.7778936609, 4.2610228013, 0, 0 },
		        { 4.3360270513, 4.5664891522, 5.1491771521 , 0 },
		        { 5.0662061498, 5.3792700335, 6.0495276805 , 0 },
		        { 5.6548408694, 5.8253532155 , 6.2104149036 , 6.9593116508 }
		    };
			// The Bessel tables are indexed by Slope (row) and section (column). The
			// Linkwitz-Riley table uses Slope / 2, so Slope must stay within the rows of the table
			// that applies.
			double[] bessel4 = new double[] { 1.0000000, 2.3221853546, 3.6467385953, 4.9717868586 };

			double[] bw2Factors = new double[] { 0, 1, 0.5773502692, 0.4030076571, 0.3086066999, 0.2496411504, 0.2093977333, 0.1802208568, 0.1581178777 };

			double[,] linkwitzRileyFactors = new double[,]{
				{ 0, 0, 0, 0 },
				{ 2.0,0,0,0 },
				{ 1.4142135624,1.4142135624,0,0 },
				{ 2.0,1.0,1.0,0 },
				{ 1.847759065,0.7653668647,1.847759065,0.7653668647 }
			};
			// Row 0 holds a1, row 1 a2 and row 2 b0 of each section. Row 3 holds the overall gain,
			// in column 0 only.
			double[,] coefficients = new double[4, channels];

			const int TwoPole = 0;
			const int Butterworth = 1;
			const int LinkwitzRiley = 2;
			const int Bessel = 3;
			// Every cutoff is clamped between these two radian limits before trigonometry, both at
			// the start and after each Bessel scaling.
			const double MinW = 3.272492347489368e-07;
			const double MaxW = 2.8797932657906435;

			// Order starts at 4. TwoPole uses 2 and Linkwitz-Riley with an odd Slope uses 5. The
			// result is then kept within 1 and MaxOrder.
			int order = 4;

			if( settings.Type == TwoPole ) {
				order = 2;
			} else {
				if( settings.Type == LinkwitzRiley &&
					settings.Slope % 2 != 0 ) {
					order++;
				}
			}
			if( order < 1 ) {
				order = 1;
			}
			if( order > settings.MaxOrder ) {
				order = settings.MaxOrder;
			}
			// 1000 Hz at 48000 Hz gives w0 ≈ 0.1309 rad.
			double w0 = TwoPi * settings.Frequency / settings.SampleRate;
			if( w0 < MinW ) {
				w0 = MinW;
			}
			if( w0 > MaxW ) {
				w0 = MaxW;
			}

			int currentOrder = order;
			// Bypass sets the remaining order to 0, which makes every section take the flat
			// branch.
			if( settings.Bypass ) {
				currentOrder = 0;
			}

			// 6 dB gives ≈ 1.995 in row 3.
			double gain = Math.Pow( 10.0, settings.Gain / 20.0 );

			coefficients[3, 0] = gain;

			// The sections use up currentOrder. With order 5 and 3 columns, the first two columns
			// are second order (5 → 3 → 1), the third is first order (1 → 0), and any column after
			// the order runs out is flat.
			for( int index = 0; index < channels; index++ ) {
				double a1;
				double a2;
				double b0;
				double w = w0;

				// For Bessel, every section's cutoff is first scaled by bw2Factors[Slope]:
				// multiplied for low pass and divided otherwise.
				if( settings.Type == Bessel )
				{
					if( settings.LowPass == 1 ) {
						w *= bw2Factors[settings.Slope];
					} else {
						w /= bw2Factors[settings.Slope];
					}
				}

				// A flat section stores a1 = 0, a2 = cos w and b0 = −1.
				if( currentOrder == 0 ) {
					// Flat
					a1 = 0.0;
					a2 = Math.Cos( w );
					b0 = -1.0;
				} else if( currentOrder == 1 ) {
					// A first-order Bessel section applies a further per-section scale before the
					// clamp.
					if( settings.Type == Bessel ) {
						if( settings.LowPass == 1 ) {
							w *= bessel4[index];
						} else {
							w /= bessel4[index];
						}
						if( w < MinW ) {
							w = MinW;
						}
						if( w > MaxW ) {
							w = MaxW;
						}
					}

					// First Order
					a1 = ( Math.Cos( w ) + Math.Sin( w ) - 1.0 ) / ( Math.Cos( w ) - Math.Sin( w ) - 1.0 );
					a2 = Math.Cos( w );
					b0 = 0;

					// The first-order formula is a1 = (cos w + sin w − 1) / (cos w − sin w − 1),
					// with b0 = 0 marking the section as first order.
					currentOrder--;
				} else {
					double q;
					// Second order
					if( settings.Type == TwoPole ) {
						// TwoPole takes its damping as 1 / QFactor directly from the settings.
						q = 1.0 / settings.QFactor;
					} else if( settings.Type == Bessel ) {
						// Bessel
						q = sqrtFactors[settings.Slope, index];
						// Bessel sections take the damping from sqrtFactors and further scale the
						// cutoff by qFactors.
						if( settings.LowPass == 1 ) {
							w *= qFactors[settings.Slope, index];
						} else {
							w /= qFactors[settings.Slope, index];
						}
						if( w < MinW ) {
							w = MinW;
						}
						if( w > MaxW ) {
							w = MaxW;
						}
					} else if( settings.Type == Butterworth || settings.Type == LinkwitzRiley ) {
						// Butterworth / LinkwitzRiley 
						if( settings.Type == LinkwitzRiley ) {
							// Linkwitz-Riley takes its damping from the table row Slope / 2.
							q = linkwitzRileyFactors[settings.Slope / 2, index];
						} else {
							// Butterworth damping: for Slope 4, index 0 gives 2·sin(3π/8) ≈ 1.848
							// and index 1 gives 2·sin(π/8) ≈ 0.765, the same values as in row 4 of
							// the Linkwitz-Riley table. An unmatched Type falls to q = 0.
							q = 2.0 * Math.Sin( ( 1 + 2 * ( ( settings.Slope / 2 ) - 1 - index ) ) * Math.PI / ( 2 * settings.Slope ) );
						}
					} else {
						q = 0;
					}

					// a1 = (2 − q·sin w) / (2 + q·sin w), with its sign flipped when w is above
					// π/2. a2 = cos w and b0 = 1 mark the section as second order.
					a1 = ( 2.0 - q * Math.Sin( w ) ) / ( 2.0 + q * Math.Sin( w ) );

					if( w > Math.PI / 2 ) {
						a1 = -a1;
					}
					a2 = Math.Cos( w );
					b0 = 1.0;
					// Second order reduces currentOrder by two 
					currentOrder -= 2;
				}
				// Writes the section's three values into its column; the gain in row 3 was set
				// before the loop.
				coefficients[0, index] = a1;
				coefficients[1, index] = a2;
				coefficients[2, index] = b0;
			}
			return ( coefficients );
		}
		#endregion
	}
}
