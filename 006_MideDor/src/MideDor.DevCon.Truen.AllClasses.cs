using Gardalor;
using System.Net.Sockets;
using Gardalor.Config;
using Basic.Net;
using Basic.Device.CameraService;
using MideDor.DevCon.Toshiba.Basic.Parser;
using Basic.Utils.Network;
using System.Net.NetworkInformation;
using Gardalor.Frames.Audio;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using System.Net.Mime;
using System.Windows;
using Basic.Device.Ptz;
using Gardalor.Globalization;
using Basic.Device.Ptz.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;





using MacroscopSDK;
using System.Collections.Concurrent;
using System.Web.Script.Serialization;
