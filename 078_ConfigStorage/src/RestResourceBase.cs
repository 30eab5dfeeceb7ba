/*
 * Base class for REST resources: each verb method throws RestNotFoundException unless a subclass
 * overrides it, so a resource answers only the verbs it implements. CheckAccessForProductType is a
 * separate hook that by default rejects every request when the disabled-features info marks the
 * REST API as disabled.
 */
using Gardalor;
using Gardalor.Action_;
using Gardalor.Config;
using Gardalor.Rest.Exceptions;

internal abstract class RestResourceBase
{
    public virtual void CheckAccessForProductType(DisabledFeaturesInfoProvider multiServerDisabledFeaturesInfoProvider, HttpRequestMethod httpMethod)
    {
        CheckProductFeatureAvailable(multiServerDisabledFeaturesInfoProvider);
    }

    public virtual object Get(CommonConfig commonConfig)
    {
        throw new RestNotFoundException();
    }

    public virtual object Post(CommonConfig commonConfig, string requestBody)
    {
        throw new RestNotFoundException();
    }

    public virtual object Put(CommonConfig commonConfig, string requestBody)
    {
        throw new RestNotFoundException();
    }

    public virtual void Delete(CommonConfig commonConfig)
    {
        throw new RestNotFoundException();
    }

    public virtual void Delete(CommonConfig commonConfig, string requestBody)
    {
        throw new RestNotFoundException();
    }

    /// <summary>
    /// Subclasses that override the access check call this to keep the REST-API-disabled rule for
    /// the verbs they do not exempt.
    /// </summary>
    protected void CheckProductFeatureAvailable(DisabledFeaturesInfoProvider disabledFeaturesInfoProvider)
    {
        if (disabledFeaturesInfoProvider.GetDisabledFeaturesInfo().IsRestApiDisabled())
        {
            throw new RestUnknownException("REST API is not available for current product version.");
        }
    }
}
