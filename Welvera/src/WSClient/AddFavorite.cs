/*
 * Sends a request to set or clear the favorite flag of an attachment, then applies the server's
 * answer to the shared files cache. The flag stored in the cache is the one in the reply's file
 * object, not the one that was sent, so the local state follows the server.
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
    public class AddFavorite : WSAction
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public AddFavorite(WebSocketClient client) : base(ActionType.ADD_FAVORITE, client)
        {
        }

        protected override string buildRequest(params object[] list)
        {
            String accessToken = (String)list[0];
            Attachment attachment = (Attachment)list[1];

            WSAuthRequest request = new WSAuthRequest();
            request.action = ActionType.ADD_FAVORITE;
            request.accessToken = accessToken;

            // Attachments with an id of zero or below are not sent, and buildRequest returns null
            // instead of JSON.
            if (attachment.id <= 0)
            {
                return null;
            }
           
            request.request.Add("attachmentId", attachment.id.ToString());
            request.request.Add("favorite", attachment.favorite.ToString());

            return request.toJson();
        }

        public override Object processResponse(WSResponse param)
        {
            if (param.response.ContainsKey("file"))
            {
                JObject json = (JObject)param.response["file"];
                Int64 attId = JSONUtils.getLong(json, "id");
                bool isFavorite = JSONUtils.getBool(json, "favorite");
                Attachment att = DataCache.files.getById(attId);
                // A file that is missing from the cache is skipped, and the response yields null
                // either way.
                if (att != null)
                {
                    att.favorite = isFavorite;
                    DataCache.files.update(att);
                }
            }

            return null;
        }
    }
}
