/*
 * Exposes the address of the ONVIF rule engine endpoint, while every IRuleEnginePort operation
 * throws NotSupportedException. Clients can reach the service but cannot list, create, modify or
 * delete rules, or query rule options.
 */
using System;
using Gardalor.ClientServer.Onvif.ServiceReferences.Analytics;

#region Class - APIDeclination

internal class AnalyticsService : IRuleEnginePort
{
    #region Private Members

    private const string endpointSuffix = "/onvif/analytics";

    #endregion

    #region Public Static Functions

    /// <summary>
    /// Appends the suffix with no separator handling. The suffix is a prefix of the analytics
    /// device suffix, so the two endpoint paths differ only after "/onvif/analytics".
    /// </summary>
    public static string BuildRuleEngineUrl(string c)
    {
        return $"{c}{AnalyticsService.endpointSuffix}";
    }

    #endregion

    #region Public Functions

    public SupportedRules GetSupportedRules(string configurationToken)
    {
        throw new NotSupportedException();
    }

    public CreateRulesResponse CreateRules(CreateRulesRequest request)
    {
        throw new NotSupportedException();
    }

    public DeleteRulesResponse DeleteRules(DeleteRulesRequest request)
    {
        throw new NotSupportedException();
    }

    public GetRulesResponse GetRules(GetRulesRequest request)
    {
        throw new NotSupportedException();
    }

    public GetRuleOptionsResponse GetRuleOptions(GetRuleOptionsRequest request)
    {
        throw new NotSupportedException();
    }

    public ModifyRulesResponse ModifyRules(ModifyRulesRequest request)
    {
        throw new NotSupportedException();
    }

    #endregion
}
#endregion
