/*
 * Requests a new folder with a given name under a parent id and decodes the server's folder reply
 * into a Folder.
 */
using System;
using Newtonsoft.Json.Linq;
using Welvera.Models;
using Welvera.Cache;
using Welvera.Utils;
using log4net;
using System.Reflection;

namespace Welvera.WSClient
{
    public class AddFolder : WSAction
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        
        

        public AddFolder(WebSocketClient client)
            : base(ActionType.ADD_FOLDER, client)
        {
        }

        /// <summary>
        /// Expects list[0] to be the token string, list[1] the name and list[2] a boxed Int64. An
        /// int in the third slot fails the unboxing cast.
        /// </summary>
        protected override string buildRequest(params object[] list)
        {
            String accessToken = (String)list[0];
            String name = (String)list[1];
            Int64 parentId = (Int64)list[2];

            WSAuthRequest request = new WSAuthRequest();
            request.action = ActionType.ADD_FOLDER;
            request.accessToken = accessToken;
            request.request.Add("name", name.ToString());
            request.request.Add("parentId", parentId.ToString());

            return request.toJson();
        }

        public override Object processResponse(WSResponse param)
        {
            // The folder is expected in the response as a JSON string rather than an object, and
            // JSONUtils decodes that string.
            String folderJson = (String)param.response["folder"];
            return JSONUtils.decode<Folder>(folderJson);
        }
    }
}
