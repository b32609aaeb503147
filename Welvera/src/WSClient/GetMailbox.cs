/*
 * Sends a mailbox request with an access token and an optional id, and turns the reply's emails
 * array into EmailAddress objects. Decoding and caching happen together, so the cache fills as a
 * side effect of each successful reply.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Welvera.Models;
using Welvera.Cache;
using Welvera.Utils;
using System.Reflection;
using log4net;

namespace Welvera.WSClient
{
    public class GetMailbox : WSAction
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public GetMailbox(WebSocketClient client)
            : base(ActionType.GET_MAILBOX, client)
        {
        }

        protected override string buildRequest(params object[] list)
        {
            String accessToken = (String)list[0];
            // Zero or less leaves the id out of the request.
            long mailboxId = (Int64)list[1];

            WSAuthRequest request = new WSAuthRequest();
            request.action = ActionType.GET_MAILBOX;
            request.accessToken = accessToken;
            if (mailboxId > 0)
            {
                request.request.Add("id", mailboxId.ToString());
            }
            return request.toJson();
        }

        public override Object processResponse(WSResponse param)
        {
            Dictionary<String, Object> response = param.response;

            // The emails key must be present, because a missing key throws before anything is
            // cached.
            JArray arr_mails = (JArray)response["emails"];

            List<EmailAddress> emails = new List<EmailAddress>();

            foreach (JToken jsonEmail in arr_mails)
            {
                // Each element is turned back into JSON text and decoded through JSONUtils, so
                // every element must decode as an EmailAddress.
                EmailAddress email = JSONUtils.decode<EmailAddress>(jsonEmail.ToString());
                // Each address is cached and also returned.
                DataCache.emails.add(email);
                emails.Add(email);
            }

            // An empty emails array returns an empty list, not null.
            return emails;
        }
    }
}
