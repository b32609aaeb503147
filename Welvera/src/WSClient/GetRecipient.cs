/*
 * Looks up recipients, filtered by whatever id, name or email a given Recipient carries, and
 * stores each decoded result in DataCache.recipients. With only a token, the request has no
 * filters. The response always yields a list, which is empty when the recipients key is missing.
 */
using System;
using System.Collections.Generic;
using log4net;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Welvera.Models;
using Welvera.Cache;
using Welvera.Utils;

namespace Welvera.WSClient
{
    public class GetRecipient : WSAction
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        

        public GetRecipient(WebSocketClient client) : base(ActionType.GET_RECIPIENT, client)
        {
        }

        protected override string buildRequest(params object[] list)
        {
            String accessToken = (String)list[0];
            Recipient recp = null;
            // The Recipient argument is optional, and list[1] may be absent or null.
            if (list.Length > 1)
            {
                recp = (Recipient)list[1];
            }

            WSAuthRequest request = new WSAuthRequest();
            request.action = ActionType.GET_RECIPIENT;
            request.accessToken = accessToken;

            // Only a positive id and a non-empty name or email are sent. A Recipient with just a
            // name therefore filters by name alone.
            if (recp != null)
            {
                if (recp.id > 0)
                {
                    request.request.Add("id", recp.id.ToString());
                }
                if (!String.IsNullOrEmpty(recp.name))
                {
                    request.request.Add("name", recp.name);
                }
                if (!String.IsNullOrEmpty(recp.email))
                {
                    request.request.Add("email", recp.email);
                }
            }

            return request.toJson();
        }
        public override Object processResponse(WSResponse param)
        {
            Dictionary<String, Object> response = param.response;
            List<Recipient> recipients = new List<Recipient>();

            if (response.ContainsKey("recipients"))
            {
                JArray arr_recipient = (JArray)response["recipients"];
                // Each element is serialized back to text and decoded through JSONUtils into a
                // Recipient, which is then cached and added to the returned list.
                foreach (JToken jsonRecipient in arr_recipient)
                {
                    Recipient recp = JSONUtils.decode<Recipient>(jsonRecipient.ToString());
                    DataCache.recipients.add(recp);
                    recipients.Add(recp);
                }
            }
            return recipients;

        }
    }
}
