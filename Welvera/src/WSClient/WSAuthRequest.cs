/*
 * Request carrying an access token; toJson builds an object holding the lowercased action, the
 * token and the request dictionary.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Welvera.Utils;

namespace Welvera.WSClient
{
    public class WSAuthRequest : WSRequest
    {
        /// <summary>
        /// AccessToken string
        /// </summary>
        public String accessToken
        {
            get;
            set;
        }

        /// <summary>
        /// To Json converter
        /// </summary>
        /// <returns>Json of request</returns>
        public override String toJson()
        {
            JObject jsonRequest = new JObject();
            jsonRequest.Add("action", (action.ToString()).ToLower());
            jsonRequest.Add("accessToken", this.accessToken);
            // The dictionary is encoded first and added as a string, so request arrives as a JSON
            // string nested inside the outer object.
            String jsonData = JSONUtils.encode(this.request);
            jsonRequest.Add("request", jsonData);
            return JSONUtils.encode(jsonRequest);
        }
    }
}
