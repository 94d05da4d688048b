/*
 * Maps the first and last server authentication statuses plus the local offline check to a login
 * outcome, and tells whether a cached SSO configuration differs from the bundled one.
 */
using Obberio.Models;
using Peak.Tools.Serialization;
using PeakConstants = Obberio.PeakConstants;

namespace Obberio
{
    public static class LoginDecision
    {
        public static LoginDecisionOutcome Decide(
            ServerAuthResponseStatus firstStatus,
            ServerAuthResponseStatus lastStatus,
            bool localUserExists,
            bool offlinePasswordMatches)
        {
            // Rejection for authentication on both attempts wins even over a matching local user.
            if (firstStatus == ServerAuthResponseStatus.Exception_Authentication &&
                lastStatus == ServerAuthResponseStatus.Exception_Authentication)
            {
                return LoginDecisionOutcome.FailBadCredentials;
            }

            // With a local user, the offline password alone decides, whatever other errors the
            // server returned.
            if (localUserExists)
            {
                if (!offlinePasswordMatches)
                {
                    return LoginDecisionOutcome.FailBadCredentials;
                }
                return LoginDecisionOutcome.ProceedWithLocalUser;
            }

            // Without a local user, errors rank upgrade, server error, offline, matching on either
            // status; example: first Offline and last UpgradeRequired gives FailNeedUpdate.
            if (firstStatus == ServerAuthResponseStatus.Exception_UpgradeRequired ||
                lastStatus == ServerAuthResponseStatus.Exception_UpgradeRequired)
            {
                return LoginDecisionOutcome.FailNeedUpdate;
            }

            if (firstStatus == ServerAuthResponseStatus.Exception_InternalServerError ||
                lastStatus == ServerAuthResponseStatus.Exception_InternalServerError)
            {
                return LoginDecisionOutcome.FailServerError;
            }

            if (firstStatus == ServerAuthResponseStatus.Exception_Offline ||
                lastStatus == ServerAuthResponseStatus.Exception_Offline)
            {
                return LoginDecisionOutcome.FailOffline;
            }

            return LoginDecisionOutcome.FailGeneric;
        }

        /// <summary>
        /// False when either side is null; otherwise compares the serialized forms, so any
        /// difference in serialized content asks for a refresh.
        /// </summary>
        public static bool ShouldRefreshSsoConfigurationsCache(SsoConfigurations bundled, SsoConfigurations cached)
        {
            if (bundled is null || cached is null)
            {
                return false;
            }
            return PeakSerializer.Serialize(bundled) != PeakSerializer.Serialize(cached);
        }
    }
}
