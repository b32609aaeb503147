/*
 * Builds the login request and turns the server's reply into a LoggedUser. buildRequest takes
 * positional arguments email, password and Preferences. It returns null when either credential is
 * null or empty, and otherwise serializes a non-authenticated request carrying the client id and
 * secret. processResponse reads code and albumPlaceholder from the response and fills the user
 * fields only when a user object is present.
 */
using Welvera.Models;
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Reflection;

namespace Welvera.WSClient
{
    public class Login : WSAction
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public Login(WebSocketClient client)
            : base(ActionType.LOGIN, client)
        {
        }

        protected override String buildRequest(params object[] list)
        {

            LOGGER.Debug("list: " + list.Length);

            WSNonAuthRequest request = new WSNonAuthRequest();
            request.action = ActionType.LOGIN;
            //Parameters
            String email = (String)list[0];
            String password = (String)list[1];

            if (String.IsNullOrEmpty(email))
            {
                return null;
            }
            if (String.IsNullOrEmpty(password))
            {
                return null;
            }

            // Read only after both credentials pass, so a call that returns null never touches the
            // third argument.
            Preferences preferences = (Preferences)list[2];

            request.clientId = preferences.clientId;
            request.clientSecret = preferences.clientSecret;
            request.request.Add("email", email);
            request.request.Add("password", password);

            return request.toJson();
        }

        public override object processResponse(WSResponse param)
        {
            //username, email, status,code

            LoggedUser loggedUser = new LoggedUser();
            // The Dictionary indexer throws KeyNotFoundException if the response lacks code or
            // albumPlaceholder.
            String code = (String)param.response["code"];
            String albumPlaceholder = (String)param.response["albumPlaceholder"];
            loggedUser.code = code;
            loggedUser.albumPlaceholder = albumPlaceholder;

            JObject user = (JObject)param.response["user"];

            if (user != null)
            {

                //user info
                String status = (String)user["status"];
                String email = (string)user["email"];
                String accountType = (string)user["accountType"];
                String username = (string)user["username"];
                String idString = (string)user["id"];
                String resetLocalDb = (string)user["resetLocalDb"];

                loggedUser.status = status;
                loggedUser.email = email;
                loggedUser.accountType = accountType;
                loggedUser.username = username;

                // id and resetLocalDb stay unset when absent or empty; a non-numeric value makes
                // long.Parse throw FormatException.
                if (!String.IsNullOrEmpty(idString))
                {
                    loggedUser.id = long.Parse(idString);
                }

                if (!String.IsNullOrEmpty(resetLocalDb))
                {
                    loggedUser.resetLocalDb = long.Parse(resetLocalDb);
                }
            }

            return loggedUser;
        }
    }
}
