using System;
using Gardalor.RealTimeFrameProviding;
using Basic.Collections;
using Basic.Config;
using Basic.Data;
using Basic.Deprecated;
using Basic.Deprecated.DbObjects.Css;
using Gardalor.Services;
using Basic.Deprecated.SharedPlace;
using Gardalor.Misc;
using Gardalor.Misc.HttpUtility;
using MideDor.DevCon.Panasonic.Models.IO;
using Basic.Utils.Network;
using ContBox.Errors;
using Gardalor.Utils;
using MideDor.VideoServiceProviding;
using System.Text.RegularExpressions;
using Gardalor.Config;
using PanoramicModeController = CommonCameraCommands;

public abstract class StreamSessionBase {
  protected readonly ConnectionParameters ConParams;
  string currentUid;
  PanoramicModeController panoramicModeController;

  protected abstract string BuildKeepAliveUrl(string cookie);
  protected abstract string BuildStartUrl(string cookie);
  protected abstract string BuildStopUrl(string cookie);
  readonly object syncRoot = new object();
  protected StreamSessionBase(ConnectionParameters conParams) {
    ConParams = conParams;
  }

  public void ChangePanoramicMode(PanoramicMode panoramicMode) {
    panoramicModeController = new PanoramicModeController(ConParams);
    panoramicModeController.ChangePanoramicMode(panoramicMode);
  }

  public string ResolveStartUrl() {
    var mcoookie = FetchUid();
    if(string.IsNullOrEmpty(mcoookie)) return null;

    lock(syncRoot) {
      currentUid = mcoookie;
      return BuildStartUrl(currentUid);
    }
  }

  public virtual void StopSession() {
    var stopSoundPath = string.Empty;
    lock(syncRoot) {
      if(!string.IsNullOrEmpty(currentUid)) {
        stopSoundPath = BuildStopUrl(currentUid);
        currentUid = null;
      }
    }
    if(!string.IsNullOrEmpty(stopSoundPath)) {
      var stopSoundStatus = CgiRequestExecutor.ExecuteGetRequest(CgiContext, ConParams, stopSoundPath);
      if(stopSoundStatus == null) {
        Logger.Error("{AE4E3D01-66D1-46D3-B5E5-2F0E5A5E9DAF}");
      }
    }

    panoramicModeController?.DecrementUsage();
  }

  public virtual string FetchUid() {
    try {
      var path = UidRequestPath();
      var response = CgiRequestExecutor.ExecuteGetRequest(CgiContext, ConParams, path);
      if(string.IsNullOrEmpty(response)) {
        Logger.Warn("{E35E8586-A898-4C43-8640-E99A0160B6CB}");
        return null;
      }

      var giUid = Regex.Match(response, @"(?<=var\s+giUid\s*=\s*)\d+", RegexOptions.IgnoreCase).Value;
      return giUid;
    } catch(System.Threading.ThreadAbortException) {
      return null;
    } catch(System.Threading.ThreadInterruptedException) {
      return null;
    } catch(Exception exc) {
      Logger.LogException(exc, "{DAE61040-0982-4D17-B22A-2877D9975F7D}");
      return null;
    }
  }

  protected virtual string UidRequestPath() {
    string path;
    if(!ConParams.IsMultiChannelServer) {
      path = @"/cgi-bin/getuid?FILE=1&vcodec=jpeg";
    } else {
      path = string.Format(@"/cgi-bin/getuid?FILE=1&vcodec=jpeg&ch={0}", ConParams.ChannelNum);
    }
    return path;
  }

  public void KeepAlive() {
    try {
      string cookie;
      lock(syncRoot) {
        cookie = BuildKeepAliveUrl(currentUid);
      }
      CgiRequestExecutor.ExecuteGetRequest(CgiContext, ConParams, cookie);
    } catch(System.Threading.ThreadAbortException) {
    } catch(System.Threading.ThreadInterruptedException) {
    } catch(Exception exc) {
      Logger.LogException(exc, "{D2D45496-45A7-4266-AA31-3C7B209A5FF3}");
    }
  }

  protected static readonly HttpResponseReader CgiContext = new HttpResponseReader();
}

public class JpegSessionStream : StreamSessionBase {
  readonly string additionalParamString;
  public JpegSessionStream(ConnectionParameters conParams, string additionalParamString) : base(conParams) {
    this.additionalParamString = additionalParamString;
  }

  public override string FetchUid() {
    var mcoookie = base.FetchUid();
    if(!string.IsNullOrEmpty(mcoookie)) {
      SharedPlace<Guid, string>.SafeContainer[ConParams.Id] = mcoookie;
    }
    return mcoookie;
  }

  protected override string BuildStartUrl(string cookie) {
    var requestParamsString = !ConParams.IsMultiChannelServer
      ? $"/cgi-bin/jpeg?uid={cookie}&connect=start{additionalParamString}"
      : $"/cgi-bin/jpeg?uid={cookie}&connect=start&ch={ConParams.ChannelNum}{additionalParamString}";
    return requestParamsString;
  }
  protected override string BuildKeepAliveUrl(string cookie) {
    var requestParamsString = !ConParams.IsMultiChannelServer
      ? $"/cgi-bin/keep_alive?uid={cookie}&mode=jpeg&protocol=http"
      : $"/cgi-bin/keep_alive?uid={cookie}&ch={ConParams.ChannelNum}&mode=jpeg&protocol=http";
    return requestParamsString;
  }
  protected override string BuildStopUrl(string cookie) {
    var requestParamsString = !ConParams.IsMultiChannelServer
      ? $"/cgi-bin/jpeg?connect=stop&UID={cookie}"
      : $"/cgi-bin/jpeg?connect=stop&UID={cookie}&ch={ConParams.ChannelNum}";
    return requestParamsString;
  }

  public override void StopSession() {
    base.StopSession();
    SharedPlace<Guid, string>.SafeContainer[ConParams.Id] = null;
  }
}
