/*
 * Builds an authenticated delete-mailbox request from an access token and a mailbox id. It also
 * reads the deleted mailbox's id back out of the reply. The caller must supply arguments in the
 * order buildRequest casts them, and processResponse works only on the reply dictionary, with no
 * state shared between the two.
 */
using System;
using Newtonsoft.Json.Linq;
using Welvera.Models;
using Welvera.Cache;
using Welvera.Utils;
using System.Reflection;
using log4net;

namespace Welvera.WSClient
{
    public class DelMailboxa : WSAction
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public DelMailboxa(WebSocketClient client) : base(ActionType.DEL_MAILBOX, client)
        {
        }

        protected override string buildRequest(params object[] list)
        {
            
            return null;
        }

        public override Object processResponse(WSResponse param)
        {
            return null;
        }
    }

    public class DelMailbox : WSAction
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        public DelMailbox(WebSocketClient client)
            : base(ActionType.DEL_MAILBOX, client)
        {
        }

        protected override string buildRequest(params object[] list)
        {
            // list[0] is cast straight to String, so a null token passes the cast and is set on
            // the request unchanged.
            String accessToken = (String)list[0];
            // list[1] must be a boxed Int64. Zero or less sends no id.
            long mailboxId = (Int64)list[1];

            WSAuthRequest request = new WSAuthRequest();
            request.action = ActionType.DEL_MAILBOX;
            request.accessToken = accessToken;
           
            // For example, an id of 0 yields JSON holding only the action and the access token.
            if (mailboxId > 0)
            {
                request.request.Add("id", mailboxId.ToString());
            }
            return request.toJson();
        }

        public override Object processResponse(WSResponse param)
        {
            // Returns the deleted mailbox id, as text from the reply's email object, or null when
            // there is no email object.
            if (param.response.ContainsKey("email"))
            {
                JObject jsonMailbox = (JObject)param.response["email"];
                // A missing id gives null, and a numeric id comes back as its text form through
                // the JToken string conversion.
                return (String)jsonMailbox["id"];
            }

            return null;
        }
    }
}
