/*
 * Base for request processors that serve one channel. A subclass typically calls HasQueryString,
 * then ParseRequestParameters, then CheckIfArchWorkAllowed or CheckIfLiveWorkAllowed. Each of
 * these sends a 400 response and returns false on failure, so the caller should stop at the first
 * false. ParseRequestParameters fills Parser.ChannelId and SecChannel, and the access checks and
 * subclasses read those values afterwards.
 */
using System;
using Gardalor.Config;
using Gardalor.ClientServer.RawProcessors;

public abstract class ChannelRequestProcessorBase : RequestProcessorBase {

    protected readonly ChannelRequestParser Parser;

    /// <summary>
    /// Because the field is volatile, reads see the value that MarkStopped last wrote from another
    /// thread.
    /// </summary>
    protected volatile bool Stopped = false;

    protected SecChannel SecChannel;

    private readonly RequestValidatorBase _validator2;

    private readonly IAuthorizator _authorizator;

    protected virtual Guid ParsedChannelId {
        get {
            return this.Parser.ChannelId;
        }
    }

    /// <summary>
    /// Under root access this builds a synthetic "root" user whose group has every grant. Otherwise
    /// the user comes from the authorizator for RequestUser.
    /// </summary>
    protected User CurrentUser {
        get {
            if (ChannelDirectory.IsRootAccess()) {
                var ug = new UserGroup();
                ug.GrantAll();
                return new User { Name = "root", Group = ug };
            }
            return _authorizator.TryGetAuthenticatedUser(RequestUser);
        }
    }

    public ChannelRequestProcessorBase(RequestValidatorBase requestValidator, IAuthorizator authorizator) {
        _validator2 = requestValidator;
        _authorizator = authorizator;
        Parser = new ChannelRequestParser();
    }

    public Guid ChannelId {
        get {
            return Parser.ChannelId;
        }
    }

    public void MarkStopped() {
        Stopped = true;
    }

    /// <summary>
    /// Only the presence of '?' is checked, so a URL ending in a bare '?' passes.
    /// </summary>
    protected bool HasQueryString() {
        if (Request.RawUrl.IndexOf('?') == -1) {
            Send400("Input parameters required");
            return false;
        }
        return true;
    }

    protected virtual bool ParseRequestParameters() {
        try {
            Parser.ParseChannel(QueryHelpers);
        } catch (ParameterParseException exp) {
            Send400(exp.Message);
            return false;
        }
        // An id left at Guid.Empty by an unmatched name or number also reaches this lookup.
        SecChannel = ChannelDirectory.ChannelsConfig.GetChannel(ChannelId);
        if (SecChannel == null) {
            Send400("Channel is not found");
            return false;
        }
        if (SecChannel.IsDisabled) {
            Send400("Channel is disabled. Check your configuration");
            return false;
        }
        return true;
    }

    protected bool CheckIfArchWorkAllowed() {
        var cgal = new AccessRequest { LayeredAddress = Request.RemoteEndPoint.Address.ToString() };
        // The archive check receives only the user's group, while the live check below receives
        // the whole user.
        if (!_validator2.CanGetArchiveVideo(CurrentUser.Group, ChannelId, cgal)) {
            Send400("Access denied");
            return false;
        }

        return true;
    }

    protected bool CheckIfLiveWorkAllowed() {
        var cgal = new AccessRequest { LayeredAddress = Request.RemoteEndPoint.Address.ToString() };
        if (!_validator2.CanGetRtVideo(CurrentUser, ChannelId, cgal)) {
            Send400("Access denied");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Both branches return UTF-8 bytes. The JSON branch's StreamWriter with Encoding.UTF8 writes a
    /// byte-order mark first, while the XML branch uses UTF8Encoding(false) and writes none.
    /// </summary>
    protected static Byte[] SerializeResponse(object mpd, bool asJson = false) {
        if (asJson) {
            var mpdSerializer = new JsonConverter();
            byte[] bytes;
            using (var mStream = new System.IO.MemoryStream()) {
                using (var sr = new System.IO.StreamWriter(mStream, System.Text.Encoding.UTF8) { AutoFlush = true }) {
                    sr.Write(mpdSerializer.ToStringObject(mpd, true));
                }
                // Disposing the StreamWriter also closes mStream, and ToArray still works on a
                // closed MemoryStream.
                bytes = mStream.ToArray();
            }
            return bytes;
        } else {
            var settings = new System.Xml.XmlWriterSettings { Indent = true, IndentChars = "  ", NewLineChars = "\r\n", Encoding = new System.Text.UTF8Encoding(false) };
            var mxl = new System.Xml.Serialization.XmlSerializer(mpd.GetType(), "http://www.video-vendor.example");
            byte[] mpdBytes;
            using (var xmlStream = new System.IO.MemoryStream()) {
                using (var writer = System.Xml.XmlWriter.Create(xmlStream, settings)) {
                    mxl.Serialize(writer, mpd);
                }
                mpdBytes = xmlStream.ToArray();
            }
            return mpdBytes;
        }
    }
}
