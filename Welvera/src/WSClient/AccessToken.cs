/*
 * Builds the request that exchanges a code for an access token and turns the reply into a
 * LoggedUser holding only that token. The code comes from the caller's LoggedUser, such as the one
 * Signup fills. The request is non-authenticated and also carries the client credentials from
 * Preferences and a device fingerprint, so the fingerprint lookup must succeed before anything is
 * built.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Welvera.Models;
using Welvera.Cache;
using Welvera.Utils;
using log4net;
using System.Reflection;

namespace Welvera.WSClient
{
    public class AccessToken : WSAction
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        
        public AccessToken(WebSocketClient client) : base(ActionType.ACCESS_TOKEN, client)
        {
        }

        /// <summary>
        /// Expects list[0] to be a LoggedUser with its code set and list[1] to be Preferences. A
        /// shorter array or other types throw on the index or the cast.
        /// </summary>
        protected override string buildRequest(params object[] list)
        {
            LoggedUser user = (LoggedUser)list[0];
            Preferences pref = (Preferences)list[1];

            WSNonAuthRequest request = new WSNonAuthRequest();
            request.action = ActionType.ACCESS_TOKEN;
            request.clientId = pref.clientId;
            request.clientSecret = pref.clientSecret;

            request.request.Add("code", user.code);
            request.request.Add("grantType", "authorization_code");
            String fingerprint = "";
            try
            {
                // A fingerprint failure is logged, reported through
                // Program.CriticalExceptionCaught and rethrown, so no request is built without a
                // deviceKey.
                fingerprint = DeviceFingerPrint.Value();
            }
            catch (Exception ex)
            {
                LOGGER.Fatal("Error getting fingerpring from device", ex);
                Program.CriticalExceptionCaught("Low memory exception during getting device fingerprint.", ex);
                throw ex;
            }
            request.request.Add("deviceKey", fingerprint);

            return request.toJson();
        }

        /// <summary>
        /// Returns a new LoggedUser in which only accessToken is filled, and every other field
        /// keeps its default.
        /// </summary>
        public override Object processResponse(WSResponse param)
        {
            LoggedUser logged_user = new LoggedUser();
            String accessToken = (String)param.response["accessToken"];
            logged_user.accessToken = accessToken;

            return logged_user;
        }
    }
}
