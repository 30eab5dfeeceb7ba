/*
 * Registers two camera models of one brand with the plugin host and supplies the stream sessions
 * that read their video. The static constructor fills ModelNames before any registration reads it;
 * Initialize then registers, for each model, a discovery rule, capabilities, a camera-service
 * factory and one stream description per video format. Each factory maps the format of each
 * configured substream to a frame-provider type. StreamSessionBase2 and CompactStreamSessionBase
 * open an optional motion monitor and a VdgClient, and PlaybackLoop passes the client callbacks
 * that send H.264 units to FrameAssembler or MJPEG data to Dispatcher, while
 * SanyoHttpStreamProvider builds the stream URL before its base OpenStream runs and can push
 * resolution and frame-rate settings over HTTP.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Timers;
using Gardalor;
using Gardalor.Config;
using Gardalor.Diagnostic;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.Http;
using Basic.Device.Discovery.Verificators.RegularExpression;
using Basic.Exceptions;
using Basic.Utils.Network;
using MideDor;
using MideDor.DevCon;
using MideDor.DevCon.Novus.Models.Video;
using VdgStreamType = MideDor.DevCon.Caldabex.Models.Caldabex_xxx.Video.VdgStreamType;



public class SanyoVccPlugin:IPlugin{
  public const string LegacyModelGuid = "A43F1B83-5CDE-4641-8626-15CF246B2AD4";
  public const string Hd4600ModelGuid = "9761BDA2-291C-48A5-89FE-BCCAF5F55018";
  public const string BrandName = "Sanyo";
  /// <summary>
  /// Filled once by the static constructor; both Register methods index it by their model GUID, so
  /// a GUID that is not added there makes registration throw KeyNotFoundException.
  /// </summary>
  public static Dictionary<Guid,string>ModelNames;
  void RegisterHd4600Model(IPluginHost pluginHost){
    var regInfo=new DevType_RegInfo();
    regInfo.GetDiscoveryKit=()=>{
      // Discovery accepts a device only when the brand and model both match, case-insensitively;
      // the model pattern allows optional whitespace, so "HD4600", "hd 4600" and "HD  4600" all
      // match.
      return new OnvifDiscoveryKit(
       new System.Text.RegularExpressions.Regex(BrandName,System.Text.RegularExpressions.RegexOptions.IgnoreCase),
        new System.Text.RegularExpressions.Regex(@"HD\s*4600",System.Text.RegularExpressions.RegexOptions.IgnoreCase),
        null,
       Basic.Device.Discovery.Verificators.RegularExpression.RegexVerificationFlags.None
      ); 
    };
    regInfo.DeviceTypeGuid=new Guid(Hd4600ModelGuid);
    regInfo.DevTypeBrandName=BrandName;
    regInfo.DevTypeModelName=ModelNames[regInfo.DeviceTypeGuid];
    regInfo.Capabilities=
      DevType_Capabilities.HttpPortDetection
    |DevType_Capabilities.HasMediaStreams
    |DevType_Capabilities.IsCamera;
    regInfo.ExternalNetworkPortDescriptors=new List<ExternalNetworkPortDescriptor>{NetworkPortCatalog.DefaultPortDescriptor};
    regInfo.GetCameraService=(conParam,subParams)=>{
      var service=new CameraService(
        conParam,subParams
      );
      service.PtzController=new CgiPtzController8(
        conParam.Address,
        conParam.Login,
        conParam.Password
      );
      // The factory reads subParams[0] unguarded, so it needs at least one substream; a format
      // other than H264 or MJPEG leaves the Primary entry unset.
      if(subParams[0].StreamFormat==VideoStreamFormats.H264)
        service.StreamClasses[ChannelStreamTypes.Primary]=typeof(HttpFrameProvider);
      else if(subParams[0].StreamFormat==VideoStreamFormats.MJPEG)
        service.StreamClasses[ChannelStreamTypes.Primary]=typeof(HttpFrameProviderAlt);
      // Only exactly two substreams configure the extra stream; any further entries are ignored.
      if(subParams.Length==2){
        if(subParams[1].StreamFormat==VideoStreamFormats.H264)
          service.StreamClasses[ChannelStreamTypes.ExtraStream]=typeof(HttpFrameProvider);
        else if(subParams[1].StreamFormat==VideoStreamFormats.MJPEG)
         service.StreamClasses[ChannelStreamTypes.ExtraStream]=typeof(HttpFrameProviderAlt);
      }
      return service;
    };
    // Two stream descriptions follow, one per format, both over HTTP and both offering Primary and
    // ExtraStream; their parameter arrays hold two default elements.
    pluginHost.RegisterDevType(regInfo);
    {
      var streamInfo=new MediaStream_RegInfo();
      streamInfo.DeviceTypeGuid=new Guid(Hd4600ModelGuid);
      streamInfo.StreamFormat=VideoStreamFormats.H264;
      streamInfo.ConnectionType=NetworkConnectionTypes.HTTP;
      streamInfo.Capabilities.SupportedStreamTypes=ChannelStreamTypes.Primary|ChannelStreamTypes.ExtraStream;
      streamInfo.Capabilities.SupportedExtraParameters=new DeviceParameters[2];
      streamInfo.Capabilities.SupportedDeviceParameters=new DeviceParameters[2];
      pluginHost.RegisterMediaStreamInfo(streamInfo);
    }
    {
      var streamInfo=new MediaStream_RegInfo();
      streamInfo.DeviceTypeGuid=new Guid(Hd4600ModelGuid);
      streamInfo.StreamFormat=VideoStreamFormats.MJPEG;
      streamInfo.ConnectionType=NetworkConnectionTypes.HTTP;
      streamInfo.Capabilities.SupportedStreamTypes=ChannelStreamTypes.Primary|ChannelStreamTypes.ExtraStream;
      streamInfo.Capabilities.SupportedExtraParameters=new DeviceParameters[2];
      streamInfo.Capabilities.SupportedDeviceParameters=new DeviceParameters[2];
      pluginHost.RegisterMediaStreamInfo(streamInfo);
    }
  }
  /// <summary>
  /// Runs before any static or instance member is used, so ModelNames and the model registry
  /// entries exist before Initialize reads them.
  /// </summary>
  static SanyoVccPlugin(){
    ModelNames=new Dictionary<Guid,string>();
    ModelNames.Add(new Guid(LegacyModelGuid),"VCC-HDxxxx");
    ModelNames.Add(new Guid(Hd4600ModelGuid),"VCC-HD-4600P,5600P");
    // Each model GUID and display name is also recorded in DeviceTypeRegistry.
    foreach(var modelGuid in ModelNames.Keys)
      DeviceTypeRegistry.RegisterModel(modelGuid,ModelNames[modelGuid]);
  }
  public Guid Id =>new Guid(@"C347045F-50C1-4BE1-B654-7859B0978645");
  public string Name=>BrandName;
  public string Manufacturer=>"Macroscop";
  public void Initialize(IPluginHost host){
    // The log manager is set first so that logging done while the models register, and later by
    // the sessions, goes through the host's manager.
    LogFacade.LogManager=host.GetCamerasLogManager();
    RegisterLegacyModel(host);
    RegisterHd4600Model(host);
  }
  void RegisterLegacyModel(IPluginHost pluginHost){
    var regInfo=new DevType_RegInfo();
    regInfo.GetDiscoveryKit=()=>{
      // Unlike the HD 4600 rule, the model pattern is null, so discovery for this model is given
      // only the brand pattern.
      return new OnvifDiscoveryKit(
       new System.Text.RegularExpressions.Regex(BrandName,System.Text.RegularExpressions.RegexOptions.IgnoreCase),
        null,
        null,
        Basic.Device.Discovery.Verificators.RegularExpression.RegexVerificationFlags.None
      ); 
    };
    regInfo.DeviceTypeGuid=new Guid(LegacyModelGuid);
    regInfo.DevTypeBrandName=BrandName;
    regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
    regInfo.Capabilities =
        DevType_Capabilities.HttpPortDetection
      | DevType_Capabilities.HasMediaStreams
      | DevType_Capabilities.IsCamera;
    regInfo.ExternalNetworkPortDescriptors=new List<ExternalNetworkPortDescriptor>{NetworkPortCatalog.DefaultPortDescriptor};
    regInfo.GetCameraService=(conParam,subParams)=>{
      var service=new CameraService(
        conParam,subParams
      );
      service.PtzController=new CgiPtzController8(
        conParam.Address,
        conParam.Login,
        conParam.Password
      );
      // For this model, H264 is mapped to MjpegStreamProvider7 and MJPEG to H264StreamProvider5;
      // MJPEG also fills PrimarySecondary with the same type.
      if(subParams[0].StreamFormat==VideoStreamFormats.H264)
        service.StreamClasses[ChannelStreamTypes.Primary]=typeof(MjpegStreamProvider7);
      else if(subParams[0].StreamFormat==VideoStreamFormats.MJPEG){
        service.StreamClasses[ChannelStreamTypes.Primary]=typeof(H264StreamProvider5);
        service.StreamClasses[ChannelStreamTypes.PrimarySecondary]=typeof(H264StreamProvider5);
      }
      if(subParams.Length==2){
        if(subParams[1].StreamFormat==VideoStreamFormats.H264)
          service.StreamClasses[ChannelStreamTypes.ExtraStream]=typeof(MjpegStreamProvider7);
        else if(subParams[1].StreamFormat==VideoStreamFormats.MJPEG)
          service.StreamClasses[ChannelStreamTypes.ExtraStream]=typeof(H264StreamProvider5);
      }
      return service;
    };
    // Returns true without contacting the camera.
    regInfo.SetDeviceParameters=(conParam,subParams)=>{
      return true;
    };
    pluginHost.RegisterDevType(regInfo);
    {
      var streamInfo=new MediaStream_RegInfo();
      streamInfo.DeviceTypeGuid=new Guid(LegacyModelGuid);
      streamInfo.StreamFormat=VideoStreamFormats.H264;
      // The H264 description for this model uses a TCP connection type, whereas the MJPEG one
      // below uses HTTP and also lists PrimarySecondary.
      streamInfo.ConnectionType=NetworkConnectionTypes.Tcp;
      streamInfo.Capabilities.SupportedStreamTypes=ChannelStreamTypes.Primary|ChannelStreamTypes.ExtraStream;
      streamInfo.Capabilities.SupportedExtraParameters=new DeviceParameters[2];
      streamInfo.Capabilities.SupportedDeviceParameters=new DeviceParameters[2];
      pluginHost.RegisterMediaStreamInfo(streamInfo);
    }
    {
      var streamInfo=new MediaStream_RegInfo();
      streamInfo.DeviceTypeGuid=new Guid(LegacyModelGuid);
      streamInfo.StreamFormat=VideoStreamFormats.MJPEG;
      streamInfo.ConnectionType=NetworkConnectionTypes.HTTP;
      streamInfo.Capabilities.SupportedStreamTypes=ChannelStreamTypes.Primary|ChannelStreamTypes.ExtraStream|ChannelStreamTypes.PrimarySecondary;
      streamInfo.Capabilities.SupportedExtraParameters=new DeviceParameters[2];
      streamInfo.Capabilities.SupportedDeviceParameters=new DeviceParameters[2];
      pluginHost.RegisterMediaStreamInfo(streamInfo);
    }
  }
}
/// <summary>
/// H.264 session base: OpenStream expects host, port and ContentBase to be set by a subclass before
/// it is called, then PlaybackLoop runs the reader until the token is cancelled.
/// </summary>
public abstract class StreamSessionBase2:H264RtspProviderBase{
  protected VdgClient Reader;
  protected AudioPacketHeader2 AudioHeader;
  protected MotionDetectMonitor MotionMonitor;
  /// <summary>
  /// True only after MotionMonitor.Initialize succeeded; OnMotionData checks it so motion packets
  /// are dropped when the monitor was never started.
  /// </summary>
  bool motionMonitorStarted;
  public StreamSessionBase2(ConnectionParameters conParams,SubStreamParameters subParams):base(conParams,subParams){}
  protected override bool OpenStream(CancellationToken token){
    base.OpenStream(token);
    // A motion monitor that fails to initialize ends the open with false before any VdgClient is
    // created.
    if(conParams.IsCamMDEnabled){
      MotionMonitor=new MotionDetectMonitor(Credentials2,host,port,OnMotionDetected,OnNoMotionDetected);
      motionMonitorStarted=MotionMonitor.Initialize();
      if(!motionMonitorStarted)
        return false;
    }
    // Only the stream type differs between the two branches; the byte array argument is the same
    // in both.
    if(conParams.IsSoundOn)
      Reader=new VdgClient(Credentials2,host,port,ContentBase,conParams.IsNarrow,VdgStreamType.VideoAndAudio,new byte[]{0x01,0x03,0x02});
    else
      Reader=new VdgClient(Credentials2,host,port,ContentBase,conParams.IsNarrow,VdgStreamType.VideoOnly,new byte[]{0x01,0x03,0x02});
    return Reader.Connect();
  }
  protected override void ClearSources(){
    // If Cancel throws, the catch still clears Reader before rethrowing, so a later OpenStream
    // builds a fresh client instead of reusing the failed one.
    try{
      if(Reader!=null){
        Reader.Cancel();
        Reader=null;
      }
    }catch(Exception){
      Reader=null;
      throw;
    }
  }
  protected override void PlaybackLoop(CancellationToken token){
    Reader.StartReceiving(OnVideoData,OnAudioData,OnAudioHeader,OnMotionData,token);
  }
void OnVideoData(byte[] data){
    if(data==null||data.Length==0)
      throw new Exception("Парсер возвратил пустой массив"); 
     var startCode=new byte[]{0x00,0x00,0x00,0x01};
      // The payload is split at the four-byte start code; each unit goes to FrameAssembler and
      // only the last one is flagged as ending the frame, so three units give flags false, false,
      // true, and zero units add nothing.
      var units=RtpPacketBuffer2.SplitBeforeDelimiter(data,startCode);
      if(units.Count>0)
      {
        for(int i=0;i<units.Count-1;i++)
        {
         FrameAssembler.AddNalUnit(units[i],0,units[i].Length,false,StreamId,ref startTicks);
        }
        FrameAssembler.AddNalUnit(units[units.Count-1],0,units[units.Count-1].Length,true,StreamId,ref startTicks);
      }
  }
void OnAudioData(byte[] data){
    // Audio payloads are only checked for being empty.
    if(data==null||data.Length==0)
      throw new Exception("Парсер возвратил пустой массив"); 
  }
void OnAudioHeader(byte[] data){
    if(data==null||data.Length==0)
      throw new Exception("Парсер возвратил пустой массив"); 
    // The latest header replaces any earlier one.
    AudioHeader=new AudioPacketHeader2(data,0,data.Length);
  }
void OnMotionData(byte[] data){
    // When camera motion detection is off or the monitor did not start, motion packets are dropped
    // without the empty-data check.
    if(conParams.IsCamMDEnabled&&motionMonitorStarted){
       if(data==null||data.Length==0)
        throw new Exception("Парсер возвратил пустой массив"); 
       MotionMonitor.ReportMotionState(new ShortHeader(data,0,data.Length));
    }
  }
}
public class SanyoHttpStreamProvider:StreamSessionBase2{
  public SanyoHttpStreamProvider(ConnectionParameters conParams,SubStreamParameters subParams):base(conParams,subParams){}
  protected override bool OpenStream(CancellationToken token){
    // The full address serves as the host fallback and "80" as the port fallback; Int32.Parse
    // throws FormatException if the port part is not numeric.
    host=NetworkAddressHelper.GetAddressPart(conParams.Address,AddressPart.Host,conParams.Address);
    port=Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address,AddressPart.Port,"80"));
    // A stream type other than Primary or Secondary leaves Path2 as it was, and the empty check
    // below then fails the open only if it is still null or empty.
    if(subParams.StreamType==Gardalor.StreamTypes.Primary){
      Path2=GetPrimaryStreamPath();
    }
    else if(subParams.StreamType==Gardalor.StreamTypes.Secondary){
      Path2=GetSecondaryStreamPath();
    } 
    if(string.IsNullOrEmpty(Path2))
      return false;
    ContentBase=string.Format("http://{0}:{1}{2}",host,port,Path2);
    return base.OpenStream(token); 
  }
  protected string GetPrimaryStreamPath(){
    return BuildStreamPath("0");
  }
  protected string GetSecondaryStreamPath(){
    return BuildStreamPath("1");
  }
  string BuildStreamPath(string stream){
    return "/GetStream.cgi?Video="+stream;
  }
  /// <summary>
  /// Sends up to two separate HTTP requests, one for resolution and one for frame rate, each only
  /// when the substream does not keep the camera's own setting, and logs each request URL with its
  /// response.
  /// </summary>
  public static void SetCameraSettings(ConnectionParameters conParams,SubStreamParameters subParams)
  {
    var auth=new NetworkCredential(conParams.Login,conParams.Password);
    var addr = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
    var port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port,"80"));
    // Stays null for other stream types, and interpolation then writes it as an empty string,
    // giving a query such as "?&Fps=25".
    string ch = null;
    if (subParams.StreamType == Gardalor.StreamTypes.Primary)
      ch = "CH=0";
    else if (subParams.StreamType == Gardalor.StreamTypes.Secondary)
      ch = "CH=1";
    if (subParams.IsUsingCamResolutionSetting == false)
    {
      // The resolution is converted to the camera's size code by ResolutionFormatter before it
      // goes into the Video_Size parameter.
      string res=ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);
      var result=CameraHttpClient3.SendRequest(auth,$"http://{addr}:{port}/SetMultimedia.cgi?{ch}&Video_Size={res}");
      Logger.Log("Смена разрешения."+
      System.Environment.NewLine +
      "Запрос: "+ $"http://{addr}:{port}/SetMultimedia.cgi?{ch}&Video_Size={res}" +
      System.Environment.NewLine +
      "Ответ:"+
      System.Environment.NewLine +
      result);
    }
    if (subParams.IsUsingCamFrameRateSetting == false)
    {
      var result=CameraHttpClient3.SendRequest(auth,$"http://{addr}:{port}/SetMultimedia.cgi?{ch}&Fps={subParams.LiveFrameRate}");
      Logger.Log("смена фпс." +
      System.Environment.NewLine +
      "Запрос: "+ $"http://{addr}:{port}/SetMultimedia.cgi?{ch}&Fps={subParams.LiveFrameRate}" +
      System.Environment.NewLine +
      "Ответ:"+
      System.Environment.NewLine +
      result);
    }
  }
}
/// <summary>
/// MJPEG counterpart of StreamSessionBase2: the same open, motion and cleanup steps, but it opens
/// the reader with a different byte array and passes each video payload whole to Dispatcher rather
/// than splitting it into NAL units.
/// </summary>
public abstract class CompactStreamSessionBase:MjpegFrameProviderBase2{
  protected VdgClient Reader;
  protected AudioPacketHeader2 AudioHeader;
  protected MotionDetectMonitor MotionMonitor;
  bool motionMonitorStarted;
  public CompactStreamSessionBase(ConnectionParameters conParams,SubStreamParameters subParams):base(conParams,subParams){}
  protected override  bool OpenStream(CancellationToken token){
    base.OpenStream(token);
    if(conParams.IsCamMDEnabled){
      MotionMonitor=new MotionDetectMonitor(Credentials2,host,port,OnMotionDetected,OnNoMotionDetected);
      motionMonitorStarted=MotionMonitor.Initialize();
      if(!motionMonitorStarted)
        return false;
    }
    if(conParams.IsSoundOn)
      Reader=new VdgClient(Credentials2,host,port,ContentBase,conParams.IsNarrow,VdgStreamType.VideoAndAudio,new byte[]{0x04});
    else
      Reader=new VdgClient(Credentials2,host,port,ContentBase,conParams.IsNarrow,VdgStreamType.VideoOnly,new byte[]{0x04});
    return Reader.Connect();
  }
  protected override void ClearSources(){
    try{
      if(Reader!=null){
        Reader.Cancel();
        Reader=null;
      }
    }catch(Exception){
      Reader=null;
      throw;
    }
  }
  protected override void PlaybackLoop(CancellationToken token){
    Reader.StartReceiving(OnVideoData,OnAudioData,OnAudioHeader,OnMotionData,token);
  }
void OnVideoData(byte[] data){
    if(data==null||data.Length==0)
      throw new Exception("Парсер возвратил пустой массив"); 
     // The whole payload is passed to Dispatcher unchanged, from offset 0 to its full length.
     Dispatcher.ProcessData(data,0,data.Length);
  }
/// <summary>
/// Audio payloads are ignored here, with no empty check, while audio headers below are still
/// parsed.
/// </summary>
void OnAudioData(byte[] data){
  }
void OnAudioHeader(byte[] data){
    if(data==null||data.Length==0)
      throw new Exception("Парсер возвратил пустой массив"); 
    AudioHeader=new AudioPacketHeader2(data,0,data.Length);
  }
void OnMotionData(byte[] data){
    // As in the H.264 base, motion packets count only after the monitor started successfully.
    if(conParams.IsCamMDEnabled&&motionMonitorStarted){
       if(data==null||data.Length==0)
        throw new Exception("Парсер возвратил пустой массив"); 
       MotionMonitor.ReportMotionState(new ShortHeader(data,0,data.Length));
    }
  }
}
