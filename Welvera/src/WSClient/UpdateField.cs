/*
 * Sends a request to set one field of a record identified by type and id, with optional uniqueness
 * and reset options. When the reply contains an email or attachment_version key, it sets
 * updateFieldSignal on Program.wsClient. The response always yields null.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Welvera.Models;
using System.Reflection;
using log4net;

namespace Welvera.WSClient
{
    public class UpdateField : WSAction
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public UpdateField(WebSocketClient client) : base(ActionType.UPDATE_FIELD, client)
        {
        }

        /// <summary>
        /// Expects at least seven arguments. The id goes through Convert.ToInt64, so an int, a long
        /// or a numeric string all work. The other values go through Convert.ToString, which turns
        /// null into an empty string. Optional eighth and ninth values are the unique field and the
        /// unique value.
        /// </summary>
        protected override string buildRequest(params object[] list)
        {
           
            String accessToken = (String)list[0];
			Int64 id = Convert.ToInt64(list[1]);
			String type = Convert.ToString(list[2]);
			
			String field = Convert.ToString(list[3]);
			String value = Convert.ToString(list[4]);
			String makeUnique = Convert.ToString(list[5]);
			String resetValue = Convert.ToString(list[6]);
			String uniqueField = "";
			if(list.Length >= 8) 
				uniqueField = Convert.ToString(list[7]);
            String uniqueValue = "";
			if(list.Length >= 9) 
				uniqueValue = Convert.ToString(list[8]);

            WSAuthRequest request = new WSAuthRequest();
            request.action = ActionType.UPDATE_FIELD;
            request.accessToken = accessToken;
			request.request.Add("type", type);
			request.request.Add("id", id.ToString());
			request.request.Add("field", field);
			request.request.Add("value", value);
			// Empty options are left out, while type, id, field and value are always sent, even
			// when they are empty.
			if(!string.IsNullOrEmpty(makeUnique))
				request.request.Add("makeUnique", makeUnique);
			if(!string.IsNullOrEmpty(resetValue))
				request.request.Add("resetValue", resetValue);	
			if(!string.IsNullOrEmpty(uniqueField))
				request.request.Add("uniqueField", uniqueField);
			if(!string.IsNullOrEmpty(uniqueValue))
				request.request.Add("uniqueValue", uniqueValue);	

            return request.toJson();
        }

        public override Object processResponse(WSResponse param)
        {
			if(param.response.ContainsKey("email") || param.response.ContainsKey("attachment_version"))
            {
			
				Program.wsClient.updateFieldSignal.Set();
			}
                
            return null;
        }
    }
}
