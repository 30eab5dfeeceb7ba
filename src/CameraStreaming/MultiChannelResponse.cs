/*
 * Holds a JSON reply made of a code, a message and up to sixteen string arrays under the keys ch0
 * to ch15, mapped by Newtonsoft.Json through the JsonProperty names. GetChannel turns a channel
 * number into the matching array, so callers can reach the fixed per-channel properties by number.
 */
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Newtonsoft.Json;
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace CameraStreaming
{
	internal class MultiChannelResponse
	{
		/// <summary>
		/// Backing fields; each property below reads and writes exactly one of them, with no
		/// checks.
		/// </summary>
		private string code;

		private string message;

		/// <summary>
		/// One array per channel; it stays null when the JSON has no matching key.
		/// </summary>
		private string[] channel0;

		private string[] channel1;

		private string[] channel2;

		private string[] channel3;

		private string[] channel4;

		private string[] channel5;

		private string[] channel6;

		private string[] channel7;

		private string[] channel8;

		private string[] channel9;

		private string[] channel10;

		private string[] channel11;

		private string[] channel12;

		private string[] channel13;

		private string[] channel14;

		private string[] channel15;
		
		[JsonProperty("Code")]
		public string Code
		{
			get
			{
				return code;
			}
			set
			{
				code = value;
			}
		}

		[JsonProperty("Msg")]
		public string Msg
		{
			get
			{
				return message;
			}
			set
			{
				message = value;
			}
		}

		/// <summary>
		/// The JSON keys are lower-case "chN" while the properties are "ChN"; the attribute sets
		/// the key each property binds to.
		/// </summary>
		[JsonProperty("ch0")]
		public string[] Ch0
		{
			get
			{
				return channel0;
			}
			set
			{
				channel0 = value;
			}
		}

		[JsonProperty("ch1")]
		public string[] Ch1
		{
			get
			{
				return channel1;
			}
			set
			{
				channel1 = value;
			}
		}

		[JsonProperty("ch2")]
		public string[] Ch2
		{
			get
			{
				return channel2;
			}
			set
			{
				channel2 = value;
			}
		}

		[JsonProperty("ch3")]
		public string[] Ch3
		{
			get
			{
				return channel3;
			}
			set
			{
				channel3 = value;
			}
		}

		[JsonProperty("ch4")]
		public string[] Ch4
		{
			get
			{
				return channel4;
			}
			set
			{
				channel4 = value;
			}
		}

		[JsonProperty("ch5")]
		public string[] Ch5
		{
			get
			{
				return channel5;
			}
			set
			{
				channel5 = value;
			}
		}

		[JsonProperty("ch6")]
		public string[] Ch6
		{
			get
			{
				return channel6;
			}
			set
			{
				channel6 = value;
			}
		}

		[JsonProperty("ch7")]
		public string[] Ch7
		{
			get
			{
				return channel7;
			}
			set
			{
				channel7 = value;
			}
		}

		[JsonProperty("ch8")]
		public string[] Ch8
		{
			get
			{
				return channel8;
			}
			set
			{
				channel8 = value;
			}
		}

		[JsonProperty("ch9")]
		public string[] Ch9
		{
			get
			{
				return channel9;
			}
			set
			{
				channel9 = value;
			}
		}

		[JsonProperty("ch10")]
		public string[] Ch10
		{
			get
			{
				return channel10;
			}
			set
			{
				channel10 = value;
			}
		}

		[JsonProperty("ch11")]
		public string[] Ch11
		{
			get
			{
				return channel11;
			}
			set
			{
				channel11 = value;
			}
		}

		[JsonProperty("ch12")]
		public string[] Ch12
		{
			get
			{
				return channel12;
			}
			set
			{
				channel12 = value;
			}
		}

		[JsonProperty("ch13")]
		public string[] Ch13
		{
			get
			{
				return channel13;
			}
			set
			{
				channel13 = value;
			}
		}

		[JsonProperty("ch14")]
		public string[] Ch14
		{
			get
			{
				return channel14;
			}
			set
			{
				channel14 = value;
			}
		}

		[JsonProperty("ch15")]
		public string[] Ch15
		{
			get
			{
				return channel15;
			}
			set
			{
				channel15 = value;
			}
		}
		
		/// <summary>
		/// Accepts only 0 to 15: GetChannel(3) returns Ch3, while 16 or -1 throws. A channel absent
		/// from the JSON returns null rather than throwing.
		/// </summary>
		public string[] GetChannel(int channel)
		{
			switch (channel)
			{
			case 0:
				return Ch0;
			case 1:
				return Ch1;
			case 2:
				return Ch2;
			case 3:
				return Ch3;
			case 4:
				return Ch4;
			case 5:
				return Ch5;
			case 6:
				return Ch6;
			case 7:
				return Ch7;
			case 8:
				return Ch8;
			case 9:
				return Ch9;
			case 10:
				return Ch10;
			case 11:
				return Ch11;
			case 12:
				return Ch12;
			case 13:
				return Ch13;
			case 14:
				return Ch14;
			case 15:
				return Ch15;
			default:
				// Thrown as a plain System.Exception, so only a catch of Exception itself handles
				// it.
				throw new Exception("The wrong channel number is specified.");
			}
		}
	}
}
