using Gardalor;
using Basic.Utils.IO;
using System.Net.Sockets;
using Basic.Parsers;
using Basic.Device.Net;
using Gardalor.Config;
using Basic.Net;
using Basic.Device.CameraService;
using Basic.Device.HTTP;
using Basic.FramesReading.MJPEG;
using MideDor.DevCon.Toshiba.Basic.Parser;
using Basic.FramesReading;
using Basic.Utils.Network;
using System.Net.NetworkInformation;
using Gardalor.Frames.Audio;
using Gardalor.Frames.Video;
using Gardalor.Audio;
using Gardalor.Config.Dynamic;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using VideoResolution = Gardalor.Video.Resolution;
using System.Net.Mime;
using Basic.Streaming.MjpegStreaming;
using System.Windows;
using Basic.Device.Ptz;
using Gardalor.Globalization;
using Basic.Device.Ptz.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;





using MacroscopSDK;
using IPACore.Devices;
using IPACore.Messages;
using System.Collections.Concurrent;
using System.Web.Script.Serialization;
