/*
 * Provides the shared plumbing for REST controllers, plus a query-parameter reader and a builder
 * of user-rights objects. ResolveResource asks each resolver in turn for a RestResource.
 * DispatchRequest calls that resource according to the HTTP method. WriteJsonResponse serializes
 * whatever object it is given as UTF-8 JSON. HandleException turns an exception into a status code
 * and a RestErrorDescription, which can also be written with WriteJsonResponse.
 * QueryLineParameters URL-decodes raw query values and parses them on demand.
 * RtspServiceUserInfoService copies a user's group rights and, given a config, the channels that
 * group may see.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Rest.Channels.JsonObjects;
using Gardalor.Config;
using Gardalor.Rest;
using Gardalor.Rest.Exceptions;
using Gardalor.Rest.User;
using Newtonsoft.Json;

/// <summary>
///   Контроллер ресурсов Client API.
/// </summary>
public abstract class RestControllerBase : RequestProcessorBase {
	/// <summary>
	/// Shared by HttpTrace and BuildErrorResponse; IsHttpTraceRequired only chooses the log level,
	/// not whether tracing happens.
	/// </summary>
	readonly IMcLogger Logger2;
	readonly bool IsHttpTraceRequired;

	/// <summary>
	/// Leaves the trace flag false, so HttpTrace messages go out at info level.
	/// </summary>
	protected RestControllerBase(IMcLogger logger) : base() {
		Logger2 = logger;
        IsHttpTraceRequired = false;
	}
	
    protected RestControllerBase(IMcLogger logger, bool isHttpTraceRequired) :base(){
        Logger2 = logger;
        IsHttpTraceRequired = isHttpTraceRequired;
    }
    

    /// <summary>
    /// Allows any origin, method and header, then fixes the framing for every response: chunked, no
    /// keep-alive, JSON in UTF-8.
    /// </summary>
    protected override void WriteCorsHeaders() {

        GetResponse().AddHeader("Access-Control-Allow-Origin", "*");
        GetResponse().AddHeader("Access-Control-Allow-Methods", "*");
        GetResponse().AddHeader("Access-Control-Allow-Headers", "*");
        GetResponse().SetSendChunked(true);
        GetResponse().SetKeepAlive(false);
        GetResponse().SetContentType("application/json");
        GetResponse().SetContentEncoding(Encoding.UTF8);

        AddStandardHeaders();
    }

    protected object DispatchRequest(RestResource resource) {
        object result;
        // Lower-casing with the invariant culture lets "GET", "Get" and "get" hit the same case.
        var method = GetRequest().GetHttpMethod().ToLowerInvariant();

        switch (method) {
            case "get":
                result = resource.Get();
                break;

            case "post":
                // The whole body is read as one UTF-8 string and handed to the resource unparsed;
                // disposing the reader also closes the request input stream.
                using (var reader = new StreamReader(GetRequest().GetInputStream(), Encoding.UTF8)) {
                    var requestContent = reader.ReadToEnd();
                    result = resource.Post(requestContent);
                }
                break;

            case "put":
                using (var reader = new StreamReader(GetRequest().GetInputStream(), Encoding.UTF8)) {
                    var requestContent = reader.ReadToEnd();
                    result = resource.Put(requestContent);
                }
                break;

            // DELETE has no resource result, so an empty string stands in; WriteJsonResponse then
            // serializes it as the two-character JSON string "".
            case "delete":
                resource.Delete();
                result = string.Empty;
                break;

            // Other verbs such as HEAD or OPTIONS throw RestNotFoundException, which
            // HandleException turns into a 404.
            default:
                throw new RestNotFoundException();
        }

        return result;
    }

    /// <summary>
    /// Serializes with Newtonsoft defaults and sets the length in UTF-8 bytes, not characters:
    /// {"a":"é"} is 9 characters but 10 bytes.
    /// </summary>
    protected void WriteJsonResponse(object data) {
        HttpTrace(string.Format("Generating response ({0} | {1})", GetRequest().GetAbsolutePath(), GetRequest().GetHttpMethod()));
        GetRequest().GetInputStream().Close();
        GetResponse().SetContentEncoding(Encoding.UTF8);
        var jsonString = JsonConvert.SerializeObject(data);
        byte[] buffer = Encoding.UTF8.GetBytes(jsonString);
        GetResponse().SetContentLength64(buffer.Length);
        GetResponse().GetOutputStream().Write(buffer, 0, buffer.Length);
        HttpTrace(string.Format("Finish ({0} | {1})", GetRequest().GetAbsolutePath(), GetRequest().GetHttpMethod()));
    }

    /// <summary>
    /// With the trace flag on, messages are logged at debug level; with it off, at info level.
    /// </summary>
    private void HttpTrace(string message) {
        if (IsHttpTraceRequired) {
            Logger2.LogDebug(message);
        } else {
            Logger2.LogInfo(message);
        }
    }

    /// <summary>
    /// Sets the status code on the response before returning the body object; pass needsLog false
    /// to skip logging.
    /// </summary>
    protected RestErrorDescription BuildErrorResponse(HttpStatusCode status, string message, Exception e, bool needsLog = true) {
        GetResponse().SetStatusCode((int)status);
        var desription = new RestErrorDescription(message);
        if (needsLog) { Logger2.LogException(e, message); }

        return desription;
    }

    protected RestResource ResolveResource(RestResourceContext context, string resourcePath) {
        RestResource result;

        // Resolvers are tried in the order the context yields them, and the first one that
        // resolves the path wins.
        foreach (IRestResourcesResolver resolver in context.GetResolvers()) {
            if (resolver.TryResolveResourceByResourcePath(resourcePath, out result)) {
                return result;
            }
        }

        throw new RestNotFoundException("ClientApi resource path was not resolved");
    }

    /// <summary>
    /// Checks are made with "is", so subclasses of these exception types match too, and the first
    /// matching check decides the status.
    /// </summary>
    protected object HandleException(Exception e) {
        if (e is RestNotFoundException) {
            var errorMessage = string.Format(
                "Resource is not found ({0} | {1})",
                GetRequest().GetAbsolutePath(),
                GetRequest().GetHttpMethod());

            // Exact, case-sensitive comparison: a not-found on "/api/v1/connection" still returns
            // 404 but is not logged.
            bool needsLog = GetRequest().GetAbsolutePath() != "/api/v1/connection";
            return BuildErrorResponse(HttpStatusCode.NotFound, errorMessage, e, needsLog);
        }

        if (e is RestForbiddenException) {
            // The message includes the user name from GetAuthInfo, so that call must succeed when
            // building a 403.
            var errorMessage = string.Format(
                "Resource is forbidden for user {0} ({1} | {2})",
                GetAuthInfo().UserName,
                GetRequest().GetAbsolutePath(),
                GetRequest().GetHttpMethod());
            return BuildErrorResponse(HttpStatusCode.Forbidden, errorMessage, e);
        }

        if (e is RestParsingException) {
            var errorMessage = string.Format(
                "Rest parsing exception: {0} ({1} | {2})",
                e.Message,
                GetRequest().GetAbsolutePath(),
                GetRequest().GetHttpMethod());
            return BuildErrorResponse(HttpStatusCode.BadRequest, errorMessage, e);
        }

        // Unknown REST errors map to 400, just as parsing errors do.
        if (e is RestUnknownException) {
            var errorMessage = string.Format(
                "Rest unknown exception: {0} ({1} | {2})",
                e.Message,
                GetRequest().GetAbsolutePath(),
                GetRequest().GetHttpMethod());
            return BuildErrorResponse(HttpStatusCode.BadRequest, errorMessage, e);
        }

        // Any other exception type also yields 400 and is logged with its stack through
        // LogException.
        var message = string.Format("Exception occured ({0} | {1})", GetRequest().GetAbsolutePath(),
            GetRequest().GetHttpMethod());
        return BuildErrorResponse(HttpStatusCode.BadRequest, message, e);
    }
}

/// <summary>
///   Параметры запроса в REST-запросах Client API.
/// </summary>
public class QueryLineParameters : IRestQueryLineParameters {
    /// <summary>
    /// Holds raw, still URL-encoded values; decoding happens on every read in GetAsString.
    /// </summary>
    readonly System.Collections.Generic.Dictionary<string, string> unprocessedParams;

    public QueryLineParameters(System.Collections.Generic.Dictionary<string, string> unprocessedParams) {
        this.unprocessedParams = unprocessedParams;
    }

    /// <summary>
    /// Uses the dictionary's own key comparer, so case sensitivity depends on how the caller built
    /// it.
    /// </summary>
    public bool Contains(string parameterName) {

        return unprocessedParams.ContainsKey(parameterName);
    }
    /// <summary>
    /// A missing key raises "was not found" from GetAsString, and a bad value raises "is
    /// incorrect". For example "12%33" decodes to "123" and returns 123.
    /// </summary>
    public int GetAsInteger(string parameterName) {
        int value;
        if (int.TryParse(GetAsString(parameterName), out value)) {
            return value;
        } else {
            throw new RestParsingException(string.Format("Parameter \"{0}\" is incorrect.", parameterName));
        }
    }
    /// <summary>
    /// bool.TryParse accepts only "true" or "false" in any case; "1" or "yes" throw
    /// RestParsingException.
    /// </summary>
    public bool GetAsBoolean(string parameterName) {
        bool value;
        if (bool.TryParse(GetAsString(parameterName), out value)) {
            return value;
        } else {
            throw new RestParsingException(string.Format("Parameter \"{0}\" is incorrect.", parameterName));
        }
    }

    public string GetAsString(string parameterName) {
        string value;
        if (unprocessedParams.TryGetValue(parameterName, out value)) {
            // HttpUtility.UrlDecode also turns '+' into a space.
            return System.Web.HttpUtility.UrlDecode(value);
        } else {
            throw new RestParsingException(string.Format("Parameter \"{0}\" was not found.", parameterName));
        }
    }
}

public class RtspServiceUserInfoService {
    public Gardalor.Rest.User.UserInfo CreateUserInfoForRest(User user) {
        var group = user.Group;
        // Rights come only from the user's group. The Select is deferred, so the sequence reads
        // the group's collection when it is enumerated.
        var userRights = new UserRights {
            ForbiddenAnaliticModules =
                group.ForbiddenAnaliticModules.Select(analModuleId => analModuleId),
            CanAccessEditingAnalystPlugins = group.CanAccessEditingAnalystPluginsInClient,
            CanConfigure = group.CanConfigure,
            AvailableCameras = null
        };
        return new Gardalor.Rest.User.UserInfo {
            Name = user.Name,
            Rights = userRights
        };
    }

    public Gardalor.Rest.User.UserInfo CreateUserInfoForRest(User user, CommonConfig commonConfig) {
        // A channel is included if the group may watch it either live or from the archive; with no
        // config the list is empty rather than null.
        var availableChannels = commonConfig == null
            ? new List<Guid>()
            : commonConfig.ChannelsBindings.Where(cb =>
                !cb.Value.IsRealTimeForbidden(user.Group) ||
                !cb.Value.IsArchiveForbidden(user.Group)).Select(cb => cb.Key).ToList();

        var result = CreateUserInfoForRest(user);
        // Replaces the null AvailableCameras that the single-argument overload leaves.
        result.Rights.AvailableCameras = availableChannels;

        return result;
    }
}
