/*
 * Serves authenticated "configure" REST requests against the shared configuration. If the local
 * config storage is inactive, the request is proxied to the main storage server, with a hop
 * counter in the request parameters to stop forwarding loops. Otherwise only an admin-group user
 * or the super user may proceed, and the URL is resolved to a resource object. GET reads the live
 * config, while POST, PUT and DELETE edit a clone that is notified, consistency-checked and then
 * saved. Known exceptions map to 409 or 400 and all others to the internal-error handler before
 * the response is sent.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Gardalor;
using Gardalor.Action_;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Network;
using Gardalor.Rest.Exceptions;
using Gardalor.Util.TaskUtility;
using ConfigStorage.Rest.Configure.Exceptions;

[RawRequestProcessorRegInfo(
     RequestProcessorType = typeof(ConfigureRequestProcessor),
     RequestName = "configure",
     NeedAuth = true)]
class ConfigureRequestProcessor : ApiRequestProcessorBase
{
    /// <summary>
    /// Static, so it is built once from the registered analysts and shared by every processor
    /// instance.
    /// </summary>
    static readonly ArchiveSupportChecker DefaultArchiveSupportChecker = new AnalystArchiveSupportChecker(AnalystRegistry.GetRegisteredAnalysts());
    static readonly IMcLogger Logger = ErrorReporter.CreateModuleLogger("RestConfigure");
    /// <summary>
    /// Highest hop count still forwarded: a request arriving with rawrequestlifetime 5 is rejected,
    /// and one arriving with 4 is forwarded as 5.
    /// </summary>
    const int MaxRawRequestLifetime = 4;

    readonly IConfigSynchronizer config;
    readonly DisabledFeaturesInfoProvider disabledFeaturesInfoProvider;
    readonly IStorageService mainConfig;
    readonly ResourceResolver restResourceProvider;

    public ConfigureRequestProcessor(IConfigSynchronizer configSynchronizer, DisabledFeaturesInfoProvider featuresInfoProvider, IStorageService storageService) : base(Logger)
    {
        config = configSynchronizer;
        disabledFeaturesInfoProvider = featuresInfoProvider;
        mainConfig = storageService;
        restResourceProvider = new ResourceResolver(DefaultArchiveSupportChecker);
    }

    public override void Execute()
    {
        object responseContent;

        try
        {
            Logger.LogInfo($"Start ({Request.RawUrl} | {Request.HttpMethod})");

            // The proxy path returns before SendVcioRequestResponse, so nothing is sent from here;
            // a proxy failure throws instead and is handled by the catch blocks.
            if (!config.ConfigStorageReader.GetStorageStatus().IsActive)
            {
                ForwardRequestToMainServer();
                return;
            }

            CommonConfig comConfig = config.ConfigStorageReader.GetConfig();
            Gardalor.Config.User user = comConfig.GetAuthorizedUser(AuthorizedLogin);

            // The super user is no configured user; as everywhere else it may configure.
            if (user == null ? !comConfig.CheckSuperUser(AuthorizedLogin) : !user.Group.IsAdmin)
                throw new RestForbiddenException();

            RestResourceBase resource = restResourceProvider.Resolve(Request.RawUrl);
            responseContent = ProcessRestResource(resource, comConfig, user);
        }
        catch (ConfigStorageConfigurationSaveException ex)
        {
            // Mapped to 409 Conflict, unlike the generic catch below.
            string message = $"Concurrent config modification is detected ({Request.RawUrl} | {Request.HttpMethod})";
            responseContent = HandleRestException(HttpStatusCode.Conflict, message, ex, true);
        }
        catch (RestConfigurationBrokenException ex)
        {
            string message = $"Rest configuration broken exception: {ex.Message} ({Request.RawUrl} | {Request.HttpMethod})";
            responseContent = HandleRestException(HttpStatusCode.BadRequest, message, ex, true);
        }
        catch (Exception ex)
        {
            responseContent = HandleInternalServerError(ex);
        }

        // Reached after success or any caught exception, so every non-proxied request gets exactly
        // one response.
        SendVcioRequestResponse(responseContent);
    }

    void ForwardRequestToMainServer()
    {
        // Runs before the sender is built from RequestContext, so the incremented counter is
        // already in the request parameters when the request is forwarded.
        CheckRawRequestLifetime();

        Response.AddHeader("Access-Control-Allow-Origin", "*");
        Response.AddHeader("Access-Control-Allow-Headers", "*");


        // The main server is called with the same scheme, HTTP or HTTPS, that the incoming request
        // used.
        var httpType = Request.IsHttps ? NetworkProtocol.Https : NetworkProtocol.Http;
        var mainServerConfiguration = mainConfig.GetStorageInfo();

        ServerUrls serverUrls = new ServerUrls(mainServerConfiguration.StorageLocation, httpType);
        var callMainServerSender = new ConfigStorageClientSingleCallSender(RequestContext);

        // Blocks the request thread until the asynchronous proxy call finishes and yields its
        // success flag.
        bool isProxySuccess = TaskLauncher.RunTaskSynchronously(async () => await callMainServerSender.ProxyRestRequest(serverUrls));

        if (!isProxySuccess)
            throw new RestUnknownException("Current server cannot proxy request to main server. Please, send REST API (/configure) requests to main server.");
    }

    void CheckRawRequestLifetime()
    {
        const string lifetimeKey = "rawrequestlifetime";

        int rawRequestLifetime;
        // A missing or non-numeric parameter leaves 0, so the first forward carries 1.
        Int32.TryParse(Request.Parameters[lifetimeKey], out rawRequestLifetime);

        if (rawRequestLifetime > MaxRawRequestLifetime)
            throw new RestUnknownException($"Request looping detected. Lifetime = {rawRequestLifetime}");

        rawRequestLifetime++;
        Request.Parameters[lifetimeKey] = rawRequestLifetime.ToString();
    }

    object ProcessRestResource(RestResourceBase restResource, CommonConfig config, Gardalor.Config.User user)
    {
        object result;
        bool hasToSaveConfig = false;

        HttpRequestMethod method;
        // Parsing ignores case, so "post" and "POST" both select Post; the parse result itself is
        // not checked.
        Enum.TryParse(Request.HttpMethod, true, out method);
        // Runs before any method handler, so a feature disabled for the product stops the request
        // before the config is read or cloned.
        restResource.CheckAccessForProductType(disabledFeaturesInfoProvider, method);

        switch (method)
        {
            case HttpRequestMethod.Get:
                // GET reads the shared config directly and never reaches the save step.
                result = restResource.Get(config);
                break;

            case HttpRequestMethod.Post:
                // Mutating methods edit a clone, so the config held by the reader stays unchanged
                // if the resource or the consistency check throws.
                config = RequestCloner.Clone(config);
                using (var streamReader = new StreamReader(Request.InputStream, Encoding.UTF8))
                {
                    string body = streamReader.ReadToEnd();
                    Logger.LogInfo($"Processing post{Environment.NewLine}{body}{Environment.NewLine}");
                    result = restResource.Post(config, body);
                }
                hasToSaveConfig = true;
                break;

            case HttpRequestMethod.Put:
                config = RequestCloner.Clone(config);
                using (var streamReader = new StreamReader(Request.InputStream, Encoding.UTF8))
                {
                    string body = streamReader.ReadToEnd();
                    Logger.LogInfo($"Processing put{Environment.NewLine}{body}{Environment.NewLine}");
                    restResource.Put(config, body);
                    // PUT and DELETE answer with an empty object rather than a resource result.
                    result = new object();
                }
                hasToSaveConfig = true;
                break;

            case HttpRequestMethod.Delete:
                config = RequestCloner.Clone(config);
                using (var streamReader = new StreamReader(Request.InputStream, Encoding.UTF8))
                {
                    string requestBody = streamReader.ReadToEnd();

                    // An empty body selects the parameterless Delete overload; any other body is
                    // passed to the resource.
                    if (requestBody == string.Empty)
                        restResource.Delete(config);
                    else
                        restResource.Delete(config, requestBody);

                    Logger.LogInfo($"Processing delete{Environment.NewLine}{requestBody}{Environment.NewLine}");
                    result = new object();
                    hasToSaveConfig = true;
                }
                break;

            default:
                // Methods outside GET, POST, PUT and DELETE are answered as not found.
                throw new RestNotFoundException();
        }

        if (hasToSaveConfig)
        {
            Logger.LogInfo("Saving config");
            // The order matters: channels are notified, then the config is validated, and only a
            // clean result reaches SaveConfig, so a broken config is never written.
            config.NotifyChannelsConfigChanged(null);
            CheckConfigurationBrokenErrors(config, user);
            // The field is named through "this" because the config parameter shadows it.
            this.config.ConfigWriter.SaveConfig(config);
        }

        return result;
    }

    void CheckConfigurationBrokenErrors(CommonConfig config, Gardalor.Config.User user)
    {
        string errors = string.Empty;

        var channelBinder = new ConfigChannelBinder();
        DisabledFeaturesInfo disabledFeaturesInfo = disabledFeaturesInfoProvider.GetDisabledFeaturesInfo();
        // For the super user, user is null, so a null group is passed to the consistency check.
        var usersProcessManager = new UsersProcessManager(config, user?.Group, disabledFeaturesInfo, channelBinder);

        // The handler must be set before CheckDataConsistency; each reported problem becomes one
        // localized line in errors.
        usersProcessManager.SetErrorHandler(strInfo => errors += strInfo.ToLocalizedString() + Environment.NewLine);
        usersProcessManager.CheckDataConsistency();

        // Any collected text aborts the save, and Execute turns this into 400 Bad Request.
        if (!string.IsNullOrEmpty(errors))
            throw new RestConfigurationBrokenException(errors);
    }
}
