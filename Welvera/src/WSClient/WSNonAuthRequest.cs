/*
 * Request that identifies the client by id and secret instead of an access token; Login builds
 * one.
 */
using Newtonsoft.Json.Linq;
using System;
using Welvera.Utils;

namespace Welvera.WSClient
{
    public class WSNonAuthRequest : WSRequest
    {
        public String clientId
        {
            get;
            set;
        }

        public String clientSecret
        {
            get;
            set;
        }

        public override String toJson()
        {
            JObject jsonRequest = new JObject();

            jsonRequest.Add("action", (action.ToString()).ToLower());
            jsonRequest.Add("clientId", clientId);
            jsonRequest.Add("clientSecret", clientSecret);

            // As in WSAuthRequest, request is embedded as an encoded JSON string; the result uses
            // JObject.ToString, which produces indented output.
            String jsonData = JSONUtils.encode(this.request);
            jsonRequest.Add("request", jsonData);
            return jsonRequest.ToString();
        }
    }
}
