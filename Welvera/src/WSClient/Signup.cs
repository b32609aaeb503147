/*
 * Builds the sign-up request for a new account tied to an email account and reads the reply into a
 * LoggedUser holding the returned code and basic account fields. The code stored here is what
 * AccessToken later sends to obtain an access token. The request uses the email as the username,
 * sends fixed profile values, and describes the mail server either by a known protocol id or by
 * full IMAP and SMTP settings. StatusCodes lists the server's result codes as strings.
 */
using System;
using Welvera.Models;
using Welvera.Utils;
using Newtonsoft.Json.Linq;

namespace Welvera.WSClient
{
    public class Signup : WSAction
    {
        public Signup(WebSocketClient client) : base(ActionType.SIGNUP, client)
        {
        }

        /// <summary>
        /// Expects email, password, access token and refresh token strings in slots zero to three,
        /// then Preferences in slot four and an EmailProtocol in slot five. An empty email or
        /// password returns null before Preferences is read.
        /// </summary>
        protected override string buildRequest(params object[] list)
        {
        
            String email = (String)list[0];   
            String password = (String)list[1];
            String accessToken = (String)list[2];
            String refreshToken = (String)list[3];

            if (string.IsNullOrEmpty(email))
            {
                return null;
            }
            if (string.IsNullOrEmpty(password))
            {
                return null;
            }

            WSNonAuthRequest request = new WSNonAuthRequest();
            Preferences preferences = (Preferences)list[4];
            request.action = ActionType.SIGNUP;
            request.clientId = preferences.clientId;
            request.clientSecret = preferences.clientSecret;
            // Birthday, gender and terms agreement are sent as fixed values and are not taken from
            // any argument.
            request.request.Add("birthdayDay","01");
            request.request.Add("birthdayMonth","01");
            request.request.Add("birthdayYear","1980");
            request.request.Add("gender","M");
            request.request.Add("username", email);
            request.request.Add("termsAgreement", "on");
            request.request.Add("email", email);
            request.request.Add("password", password);

            // The access and refresh tokens are optional and are sent only when non-empty.
            if (!string.IsNullOrEmpty(accessToken))
            {
                request.request.Add("accessToken", accessToken);
            }

            if (!string.IsNullOrEmpty(refreshToken))
            {
                request.request.Add("refreshToken", refreshToken);
            }

            EmailProtocol protocol = (EmailProtocol)list[5];
            // A positive protocol id refers to a protocol the server already knows. Otherwise the
            // name, hosts and ports are sent, with SSL always set to "1".
            if (protocol.id > 0)
            {
                request.request.Add("protocolId", protocol.id.ToString());
            }
            else
            {
                request.request.Add("protocolName", protocol.name.ToString());
                request.request.Add("protocolImapHost", protocol.imap.ToString());
                request.request.Add("protocolSsl", "1");
                request.request.Add("protocolSmtpHost", protocol.smtp.ToString());
                request.request.Add("protocolImapPort", protocol.imapPort.ToString());
                request.request.Add("protocolSmtpPort", protocol.smtpPort.ToString());
            }

            return request.toJson();
        }

        public override Object processResponse(WSResponse param)
        {    
            LoggedUser logged_user = new LoggedUser();
            String code = (String)param.response["code"];
            String albumPlaceholder = (String)param.response["albumPlaceholder"];
            logged_user.code = code;
            logged_user.albumPlaceholder = albumPlaceholder;
            // The user object is optional. Without it, only code and albumPlaceholder are set.
            JObject jsonUser = (JObject)param.response["user"];
            if (jsonUser != null)
            {
                String status = (String)jsonUser["status"];
                String email = (String)jsonUser["email"];
                String accType = (String)jsonUser["accountType"];
                String username = (String)jsonUser["username"];
                String id = (String)jsonUser["id"];
                logged_user.status = status;
                logged_user.email = email;
                logged_user.accountType = accType;
                logged_user.username = username;
                // The id arrives as a string. Int64.Parse throws on non-numeric text, while a null
                // or empty id leaves the field at its default.
                if (!string.IsNullOrEmpty(id))
                {
                    logged_user.id = Int64.Parse(id);
                }
            }
            return logged_user;
        }
    }

    /// <summary>
    /// Holds result codes as strings. Two-digit codes are general outcomes. Four-digit codes group
    /// into request and login errors (10xx), database errors (110x) and sign-up errors (120x).
    /// </summary>
    public class StatusCodes
    { 
        public static String _00_SUCCESS = "00";
        public static String _04_UNIMPLEMENTED_METHOD = "04";
        public static String _05_GENERAL_ERROR = "05";
        public static String _06_SERVER_ERROR = "06";
        public static String _1004_INVALID_ACCESS_TOKEN = "1004";
        public static String _1007_LOGIN_FAILD = "1007";
        public static String _1000_INVALID_REQUEST = "1000";
        public static String _1008_USERLOGIN_FAILED = "1008";
        public static String _1009_ACCESS_CODE_FAILED = "1009";
        public static String _1001_INVALID_FIELD_FORMAT = "1001";
        public static String _1005_MISSING_FIELD = "1005";
        public static String _1003_INVALID_REQUEST_FIELD = "1003";
        public static String _1010_USER_NEED_AUTHENTICATION = "1010";
        public static String _1100_DATABASE_INSERT_ERROR = "1100";
        public static String _1101_DATABASE_UPDATE_ERROR = "1101";
        public static String _1102_DATABASE_DELETE_ERROR = "1102";
        public static String _1103_DATABASE_QUERY_ERROR = "1103";
        public static String _1200_SIGNUP_ERROR = "1200";
        public static String _1201_SIGNUP_UNIQUE = "1201";
        public static String _1104_DUPLICATE_FIELD_VALUE = "1104";
        public static String _1002_INVALID_REQUEST_JSON_FORMAT = "1002";
        public static String _1105_RECORD_NOT_FOUND = "1105";
        public static String _1006_MISSING_ALL_FIELDS = "1006";
    }
}
