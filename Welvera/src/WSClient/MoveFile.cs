/*
 * Reports an attachment version's name and location to the server by sending its id, name,
 * checksum and the parent's path. The reply carries nothing the client uses, so processResponse
 * returns null.
 */
using System;
using Newtonsoft.Json.Linq;
using Welvera.Models;
using Newtonsoft.Json;
using log4net;
using System.Reflection;

namespace Welvera.WSClient
{
    public class MoveFile : WSAction
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public MoveFile(WebSocketClient client) : base(ActionType.MOVE_FILE, client)
        {
        }

        protected override string buildRequest(params object[] list)
        {
            String accessToken = (String)list[0];
            AttachmentVersion attachmentVersion = (AttachmentVersion)list[1];

            WSAuthRequest request = new WSAuthRequest();
            request.action = ActionType.MOVE_FILE;
            request.accessToken = accessToken;

            // Id and name are optional, but the checksum and parent path are always sent, so the
            // version must have a parent.
            if (attachmentVersion.id > 0)
            {
                request.request.Add("id", attachmentVersion.id.ToString());
            }
            if (!string.IsNullOrEmpty(attachmentVersion.name))
            {
                request.request.Add("name", attachmentVersion.name);
            }
            request.request.Add("fileChecksum", attachmentVersion.fileChecksum);
            request.request.Add("path", attachmentVersion.parent.path);
            // fileSeparator tells the server that the path uses backslashes.
            request.request.Add("fileSeparator", "\\");


            return request.toJson();
        }

        public override Object processResponse(WSResponse param)
        {
            return null;
        }
    }
}
