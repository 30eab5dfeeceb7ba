using System;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Rest;

/// <summary>
/// The Client API's REST requests (/api/...): the resource a resolver finds for the path answers the request's
/// method for the authorised user (his rights taken from his group) with the query's parameters; the answer is
/// its object in JSON, or the error's description.
/// </summary>
[RawRequestProcessorRegInfo(NeedAuth = true, NeedLicense = false, RequestName = "api",
    RequestProcessorType = typeof(ClientApiResourceController))]
public class ClientApiResourceController : RestControllerBase
{
    private readonly RestResourceContext _context;
    private readonly IAuthorizator _authorizator;
    private readonly ICommonConfigReader _commonConfigReader;

    public ClientApiResourceController(RestResourceContext context, IAuthorizator authorizator, ICommonConfigReader commonConfigReader)
        : base(LoggerFactory.GetLogger("ClientApi"))
    {
        _context = context;
        _authorizator = authorizator;
        _commonConfigReader = commonConfigReader;
    }

    public override void ProcessRequest()
    {
        WriteCorsHeaders();
        object result;
        try
        {
            var resource = ResolveResource(_context, GetRequest().GetAbsolutePath());
            var user = _authorizator.TryGetAuthenticatedUser(GetAuthInfo());
            resource.UserInfo = new RtspServiceUserInfoService().CreateUserInfoForRest(user, _commonConfigReader.GetCommonConfig());
            resource.RequestQueryParameters = new QueryLineParameters(GetParameters());
            result = DispatchRequest(resource);
        }
        catch (Exception e)
        {
            result = HandleException(e);
        }
        WriteJsonResponse(result);
    }
}
