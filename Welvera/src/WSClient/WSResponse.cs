/*
 * Server reply made of the action, a uuid, a Status and a dictionary of named values, which
 * actions such as Login read in processResponse.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using Welvera.Utils;

namespace Welvera.WSClient
{
    /// <summary>
    /// Class for ws response
    /// </summary>
    public class WSResponse : WSMessage
    {
        /// <summary>
        /// uuid
        /// </summary>
        public String uuid
        {
            get;
            set;
        }

        /// <summary>
        /// status
        /// </summary>
        public Status status
        {
            get;
            set;
        }

        /// <summary>
        /// response
        /// </summary>
        public Dictionary<String, Object> response
        {
            get;
            set;
        }

        /// <summary>
        /// To Json
        /// </summary>
        /// <returns>Json format</returns>
        public override String toJson()
        {
            JObject jsonResponse = new JObject();

            // Unlike requests, the action name is not lowercased here, so LOGIN stays "LOGIN".
            jsonResponse.Add("action", action.ToString());
            jsonResponse.Add("uuid", uuid);
            // status must be set, since toJson is called on it; both status and response are
            // embedded as encoded JSON strings rather than as nested objects.
            jsonResponse.Add("status", status.toJson());
            jsonResponse.Add("response", JSONUtils.encode(this.response));
            return jsonResponse.ToString();
        }
    }
}
