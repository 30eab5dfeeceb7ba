/*
 * Holds request processors. BaseGateway gives its subclasses a channel-checking sequence: a query
 * string must be present, then the channel id is parsed, then its config is looked up, then the
 * user's archive or real-time permission is checked. Each check sends its own error through
 * SendError and returns false so the caller can stop. The flv and events processors only pass
 * their dependencies on to RawRequestProcessorBase. The cameras processor writes the camera device
 * list as indented UTF-8 XML straight to the response.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RawProcessors;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;
using Gardalor.Config.XmlSerialization;

public abstract class BaseGateway : RequestProcessorBase
{
    readonly RequestValidator requestValidator;
    protected readonly ParameterReader Channel;

    protected readonly IAuthorizator _authorizator;
    /// <summary>
    /// Volatile so that a Cancel call on one thread is seen by reads on another.
    /// </summary>
    protected volatile bool IsCompleted;

    protected SecChannel SecChannel;
    private readonly IChannelsConfigReader _channelsConfigReader;

    protected virtual Guid ChannelGuid
    {
        get { return Channel.ChannelId; }
    }


    protected User CurrentUser
    {
        // With admin permission a new "root" user with default group permissions is built on every
        // access; otherwise the user is looked up from UserIdentity.
        get
        {
            if (ArchiveFlags.HasAdminPermission())
            {
                var group = new UserGroup();
                group.GrantDefaultPermissions();
                return new User {Name = "root", Group = group};
            }
            return _authorizator.TryGetAuthenticatedUser(UserIdentity);
        }
    }

    public BaseGateway(RequestValidator requestValidator, IAuthorizator authorizator, IChannelsConfigReader channelsConfigReader)
    {
        this.requestValidator = requestValidator;
        this._authorizator = authorizator;
        _channelsConfigReader = channelsConfigReader;
        // The parameter reader gets the same config reader that the channel lookup uses.
        this.Channel = new ParameterReader(channelsConfigReader);
    }

    public Guid ChannelId
    {
        get { return this.Channel.ChannelId; }
        set { this.Channel.ChannelId = value; }
    }

    public void Cancel()
    {
        this.IsCompleted = true;
    }

    protected bool ShouldReadDownloadParameters()
    {
        // Only checks that a '?' is present; a suffix with '?' but no parameters still passes.
        if (Context.Suffix.IndexOf('?') == -1)
        {
            this.SendError("Input parameters required");

            return false;
        }

        return true;
    }

    protected virtual bool ResolveChannelId()
    {
        try
        {
            this.Channel.ResolveChannelId(QueryString);
        }
        catch (ParameterParseException pex)
        {
            this.SendError(pex.Message);

            return false;
        }

        // A missing channel config yields null here through the null-conditional and is reported
        // as not found.
        this.SecChannel = this._channelsConfigReader.FindChannelConfig(this.ChannelId)?.ChDef;

        if (this.SecChannel == null)
        {
            this.SendError("Channel is not found");

            return false;
        }

        if (this.SecChannel.IsDisabled)
        {
            this.SendError("Channel is disabled. Check your configuration");

            return false;
        }

        return true;
    }

    protected bool ShoudBeAuthorizedToFetchArchiveVideo()
    {
        // Returns false without sending an error, so no response is written on this path.
        if (this.Context == null || this.Context.ApiContext == null)
        {
            return false;
        }

        ClientConnection parameters = this.GetParameters();

        // The archive check gets only the user's group, while the real-time check below gets the
        // whole user.
        if (!requestValidator.CanGetArchiveVideo(
            this.CurrentUser.Group, this.ChannelId, parameters))
        {
            this.SendError("Access denied");

            return false;
        }

        return true;
    }

    protected bool ShoudBeAuthorizedToTakePicture()
    {
        if (this.Context == null || this.Context.ApiContext == null)
        {
            return false;
        }

        ClientConnection parameters = this.GetParameters();

        if (!requestValidator.CanGetRtVideo(this.CurrentUser, this.ChannelId, parameters))
        {
            this.SendError("Access denied");

            return false;
        }

        return true;
    }

    private ClientConnection GetParameters()
    {
        // Only RemoteDate comes from the request; the other arguments are always 0, Guid.Empty and
        // ClientType.Desktop whatever the real client is.
        return new ClientConnection(
            this.Context.RemoteDate, 0,
            Guid.Empty, ClientType.Desktop, Guid.Empty);
    }

    protected static byte[] GetResponceBytes(object reqest, IMsgConverter converter)
    {
        // The converter serializes the message to text, which is then encoded as UTF-8.
        string resStr = converter.ConvertMsgToString(reqest);
        return System.Text.Encoding.UTF8.GetBytes(resStr);
    }
}

/// <summary>
/// Registered as "flv" and requires authentication but no license.
/// </summary>
[RawRequestProcessorRegInfo(NeedAuth = true, NeedLicense = false, RequestName = "flv",
    RequestProcessorType = typeof(FlvRequestProcessor))]
class FlvRequestProcessor : RawRequestProcessorBase
{
    public FlvRequestProcessor(PlatformServicesProvider platformServicesProvider, IServerSettingsCache serverSettingsCache,
        HlsServerProvider videoServerProvider)
        : base(platformServicesProvider, serverSettingsCache, videoServerProvider)
    {
    }
}

[RawRequestProcessorRegInfo(NeedAuth = false, RequestName = "cameras", RequestProcessorType = typeof(CamerasRequestProcessor))]
class CamerasRequestProcessor : RequestProcessorBase
{

    public CamerasRequestProcessor()
    {
    }

    public override void ProcessRequest()
    {
        // Serializes XmlCameras with a fixed default XML namespace.
        var bodySerializer = new XmlSerializer(typeof(XmlCameras), "http://www.vendor.example");
        var bodyFile = XmlCamerasDevicesPreparer.GetCamerasDevices();
        var ws = new XmlWriterSettings() { Indent = true, IndentChars = "  ", NewLineChars = "\r\n", Encoding = Encoding.UTF8};
        var xw = XmlWriter.Create(Response.OutputStream, ws);
        bodySerializer.Serialize(xw, bodyFile);
        // The output stream is closed before the response itself is closed.
        Response.OutputStream.Close();
        Response.CloseResponse();
    }
}

/// <summary>
/// Served without authentication or a license.
/// </summary>
[RawRequestProcessorRegInfo(NeedAuth = false, NeedLicense = false, RequestName = "events",
    RequestProcessorType = typeof(EventsRequestProcessor))]
class EventsRequestProcessor : RawRequestProcessorBase
{
    public EventsRequestProcessor(PlatformServicesProvider platformServicesProvider, IServerSettingsCache serverSettingsCache,
        HlsServerProvider videoServerProvider)
        : base(platformServicesProvider, serverSettingsCache, videoServerProvider)
    {
    }
}
