/*
 * Requests a page of files, optionally filtered by id and by a date, and adds each returned file
 * to the shared DataCache.files as an Attachment. The caller gets the parsed list, or null when
 * the server returns no files.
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
    public class GetFiles : WSAction
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        
        public GetFiles(WebSocketClient client) : base(ActionType.GET_FILES, client)
        {
        }

        /// <summary>
        /// Expects a token and three boxed Int64 values: file id, item count and page, plus an
        /// optional fifth Int64 date. An id, count or page of zero or below is left out of the
        /// request. The date is sent whenever a fifth argument is present, even when it is zero.
        /// </summary>
        protected override string buildRequest(params object[] list)
        {
            String accessToken = (String)list[0];
            long fileId = (Int64)list[1];
            long items = (Int64)list[2];
            long page = (Int64)list[3];
            bool hasDate = false;
            long date = 0;
            if (list.Length >= 5)
            {
                hasDate = true;
                date = (Int64)list[4];
            }

            WSAuthRequest request = new WSAuthRequest();
            request.action = ActionType.GET_FILES;
            request.accessToken = accessToken;
            if (page > 0)
            {
                request.request.Add("page", page.ToString());
            }
            if (items > 0)
            {
                request.request.Add("items", items.ToString());
            }
            if (fileId > 0)
            {
                request.request.Add("id", fileId.ToString());
            }
            if (hasDate)
            {
                request.request.Add("date", date.ToString());
            }

            return request.toJson();
        }

        public override Object processResponse(WSResponse param)
        {
            List<Attachment> attachments = new List<Attachment>();
            JArray att_files = (JArray)param.response["files"];
            foreach (JObject objAtt in att_files)
            {
                Attachment att = new Attachment(objAtt);
                attachments.Add(att);
                DataCache.files.add(att);
            }
            // An empty files array returns null, not an empty list, so callers must check for
            // null.
            if (att_files.Count > 0)
            {
                return attachments;
            }
            return null;
        }
    }
}
