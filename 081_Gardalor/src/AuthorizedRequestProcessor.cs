/*
 * Base for request handlers that must know which channel a request targets and whether the caller
 * may see it. ProcessRequest runs the subclass's InitializeRequest and then the base Process.
 * Subclasses call CheckInputParameters, ResolveChannel and then CheckArchiveAccess or
 * CheckRtAccess, and each of these sends an error reply and returns false when it fails.
 * ResolveChannel must run before the access checks, because they read ChannelId, which the shared
 * ChannelParser fills from the query. SerializeToBytes turns a reply object into UTF-8 JSON or
 * indented XML bytes.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using Gardalor.Config;
using Gardalor.Config.ConfigProviding;

using Gardalor.ClientServer;
using Gardalor.ClientServer.RawProcessors;

public abstract class AuthorizedRequestProcessor : RequestProcessorBase
{
  #region Fields

  /// <summary>
  /// Asked by CheckArchiveAccess and CheckRtAccess whether the request is allowed.
  /// </summary>
  private readonly RequestValidator _requestValidator;
  private readonly IAuthorizator _authorizator;
  protected readonly ChannelParameterParser ChannelParser;
  /// <summary>
  /// Volatile, so a Cancel call from another thread is seen by code that reads the flag.
  /// </summary>
  protected volatile bool IsCancelled;
  /// <summary>
  /// Set by ResolveChannel and null until then; it keeps a disabled channel's definition even
  /// though that check fails.
  /// </summary>
  protected SecChannel SecChannel;
  private IChannelsConfigReader _channelsConfigReader;

  #endregion

  #region Properties

  protected virtual Guid RequestedChannelId => ChannelParser.ChannelId;

  // NOTE console user overriding
  protected User CurrentUser
  {
    get
    {
      // In console mode every read builds a new root user whose group has all grants, so the
      // authorizator is never consulted.
      if (AppDirectories.IsConsoleMode())
      {
        var rootGroup = new UserGroup();
        rootGroup.GrantAll();

        return new User {Name = "root", Group = rootGroup};
      }

      return _authorizator.TryGetAuthenticatedUser(ChannelAccessContext);
    }
  }

  #endregion

  #region .ctors

  public AuthorizedRequestProcessor(RequestValidator requestValidator, IAuthorizator authorizator,
                                    IChannelsConfigReader channelsConfigReader)
  {
    _requestValidator = requestValidator;
    _authorizator = authorizator;
    _channelsConfigReader = channelsConfigReader;
    // The parser shares the config reader, so channel number and name lookups use the same channel
    // list that ResolveChannel searches.
    ChannelParser = new ChannelParameterParser(channelsConfigReader);
  }

  #endregion

  public Guid ChannelId => ChannelParser.ChannelId;

  /// <summary>Reads what the request gives before it is processed.</summary>
  protected abstract void InitializeRequest();

  public override void ProcessRequest()
  {
    // Request data must be read before Process runs.
    InitializeRequest();
    Process();
  }

  public void Cancel()
  {
    // Only raises the flag; stopping is left to code that reads IsCancelled.
    IsCancelled = true;
  }

  protected bool CheckInputParameters()
  {
    // A raw URL without '?' has no query string, so no channel parameter can be present.
    if (HttpRequestContext.RawUrl.IndexOf('?') == -1)
    {
      base.SendError("Input parameters required");
      return false;
    }

    return true;
  }
  
  protected virtual bool ResolveChannel()
  {
    try
    {
      // Fills ChannelId; a parse failure becomes an error reply carrying the parser's message.
      ChannelParser.ParseChannelQuery(QueryParameters);
    }
    catch (ParameterParseException ex)
    {
      base.SendError(ex.Message);
      return false;
    }

    // A channel id with no config entry leaves SecChannel null.
    SecChannel = _channelsConfigReader.FindChannelConfig(ChannelId)?.ChDef;

    if (SecChannel == null)
    {
      base.SendError("Channel is not found");
      return false;
    }

    if (SecChannel.IsDisabled)
    {
      base.SendError("Channel is disabled. Check your configuration");
      return false;
    }
    return true;
  }

  protected bool CheckArchiveAccess()
  {
    // A missing context or endpoint returns false without sending any error reply.
    if (HttpRequestContext == null || HttpRequestContext.RemoteEndPoint == null)
      return false;

    // The connection record carries only the caller's remote endpoint; the other arguments are
    // zero or empty.
    var requestRestrictions = new ClientConnection(HttpRequestContext.RemoteEndPoint, 0, Guid.Empty, ClientType.Unspecified, Guid.Empty);

    // Archive access is judged on the user's group, while CheckRtAccess passes the whole user.
    if (!_requestValidator.CanGetArchiveVideo(CurrentUser.Group, ChannelId, requestRestrictions))
    {
      base.SendError("Access denied");
      return false;
    }
    return true;
  }

  protected bool CheckRtAccess()
  {
    if (HttpRequestContext == null || HttpRequestContext.RemoteEndPoint == null)
      return false;

    var requestRestrictions = new ClientConnection(HttpRequestContext.RemoteEndPoint, 0, Guid.Empty, ClientType.Unspecified, Guid.Empty);

    if (!_requestValidator.CanGetRtVideo(CurrentUser, ChannelId, requestRestrictions))
    {
      base.SendError("Access denied");
      return false;
    }
    return true;
  }
  protected static byte[] SerializeToBytes(object f, bool t = false)
  {
    if (t)
    {
      using (var memoryStream = new MemoryStream())
      {
        using (var streamWriter = new StreamWriter(memoryStream, Encoding.UTF8) {AutoFlush = true})
        {
          // On the JSON path, Encoding.UTF8 makes the StreamWriter write a byte order mark before
          // the text, unlike the XML path below.
          streamWriter.Write(JsonHelper.Serialize(f, true));
        }

        // ToArray still returns the bytes after the writer has disposed the stream.
        return memoryStream.ToArray();
      }
    }
    else
    {
      // The XML path indents by two spaces, ends lines with CRLF and writes UTF-8 without a byte
      // order mark.
      var tmpSettings = new XmlWriterSettings
                          {
                            Indent = true,
                            IndentChars = "  ",
                            NewLineChars = "\r\n",
                            Encoding = new UTF8Encoding(false),
                          };
      // The serializer is built for the runtime type of f, so f must not be null; it uses a fixed
      // default namespace.
      var tmpDcls = new XmlSerializer(f.GetType(), "http://www.brirarel.com");

      using (var memoryStream = new MemoryStream())
      {
        using (var tmpX = XmlWriter.Create(memoryStream, tmpSettings))
        {
          tmpDcls.Serialize(tmpX, f);
        }

        return memoryStream.ToArray();
      }
    }
  }
}
