/*
 * Turns ONVIF access-control credential-request events into factors, but only for access points
 * whose tokens were supplied at construction. Any other object, any other event topic and any
 * unlisted access point yield false with a null factor. Each accepted event gives one factor built
 * from the event's credential token and access point token.
 */
using Gardalor.RealTimeFrameProviding;
using System.Collections.Generic;
using Macroscop.AnalyticsEvents;
using GUISDK.Helpers;

namespace ParsecPlugin.TwoFactorVerification
{
    internal class AccessControlFactorParser : _e1DjNuhb7EnHIS9aOxbtpCQiPwq
    {
        private readonly List<string> _accessPointTokens;

        public AccessControlFactorParser(List<string> accessPointTokens)
        {
            _accessPointTokens = accessPointTokens;
        }

        public bool _kvDDAzlteeGnPPUJ2GKjLveeoQl(object eventData, out _0a4cYdSlSAJncjee1Z5YYYN3zCo factor)
        {
            factor = null;
            _43NbetcEMRVcXa9BLJr3N07u5bb accessEvent = eventData as _43NbetcEMRVcXa9BLJr3N07u5bb;
            if (accessEvent == null)
            {
                return false;
            }

            // The topic is matched as a case-insensitive substring, so any topic that contains
            // this path also passes.
            if (!accessEvent._FAKIlUXdtvFkFwK5aBtEAyKcfuK.ContainsInvariantIgnoreCase("tns1:AccessControl/Request/Credential"))
            {
                return false;
            }

            string accessPointToken = accessEvent._VOA8ezrYZE39gyS4vpd40iUAkOA._F6uWAYD2AGunQqmhdArlr7ckUSF["AccessPointToken"];
            // List.Contains compares strings exactly and is case-sensitive, so the configured
            // tokens must match the event's tokens character for character.
            if (!_accessPointTokens.Contains(accessPointToken))
            {
                return false;
            }

            string credentialToken = accessEvent._VOA8ezrYZE39gyS4vpd40iUAkOA._W9Y8jWrpdXKgatgEVD2wu1F3cuv["CredentialToken"];

            // The credential token comes from the second collection of the event data, not the one
            // that holds the access point token.
            factor = new _we5XQchMzvn4o6Q9ikTIqWDjseA(credentialToken, accessPointToken);
            return true;
        }
    }
}
