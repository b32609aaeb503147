/*
 * Describes one attachment version and its email context in an add-file request, and turns the
 * server's file object back into a new AttachmentVersion. Empty email fields fall back to fixed
 * defaults. The file type is taken from the extension. The folder path is made relative to the
 * configured folder location, and the file name is cut off its end. Recipients go out as an array
 * of email, name and lower-cased type. The version must have a parent, because the parent's
 * extension, name, path and emailId are read without null checks.
 */
using System;
using Newtonsoft.Json.Linq;
using Welvera.Models;
using Newtonsoft.Json;
using log4net;
using Welvera.Utils;
using System.Reflection;
using System.IO;

namespace Welvera.WSClient
{
    public class AddFile : WSAction
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public AddFile(WebSocketClient client) : base(ActionType.ADD_FILE, client)
        {
        }

        /// <summary>
        /// Expects list[0] to be the access token string and list[1] to be an AttachmentVersion.
        /// </summary>
        protected override string buildRequest(params object[] list)
        {
            String accessToken = (String)list[0];
            AttachmentVersion attachmentVersion = (AttachmentVersion)list[1];

            WSAuthRequest request = new WSAuthRequest();
            request.action = ActionType.ADD_FILE;
            request.accessToken = accessToken;
            // An empty subject, email folder or message id is sent as an empty string, and an
            // empty sender address or sender name is sent as "0". Only emailThread is left out
            // entirely when it is empty.
            if (!string.IsNullOrEmpty(attachmentVersion.subject))
            {
                request.request.Add("subject", attachmentVersion.subject);
            }
            else
            {
                request.request.Add("subject", "");
            }
            if (!string.IsNullOrEmpty(attachmentVersion.getEmailSender()))
            {
                request.request.Add("emailSender", attachmentVersion.getEmailSender());
            }
            else
            {
                request.request.Add("emailSender", "0");
            }
            if (!string.IsNullOrEmpty(attachmentVersion.getSenderName()))
            {
                request.request.Add("senderName", attachmentVersion.getSenderName());
            }
            else
            {
                request.request.Add("senderName", "0");
            }
            if(!string.IsNullOrEmpty(attachmentVersion.emailFolder))
            {
                request.request.Add("emailFolder", attachmentVersion.emailFolder);
            }
            else
            {
                request.request.Add("emailFolder", "");
            }
            if(!string.IsNullOrEmpty(attachmentVersion.messageId))
            {
                request.request.Add("emailToken", attachmentVersion.messageId);
            }
            else
            {
                request.request.Add("emailToken", "");
            }
            if (!string.IsNullOrEmpty(attachmentVersion.references))
            {
                request.request.Add("emailThread", attachmentVersion.references);
            }
           
            request.request.Add("folderId", "0");
            request.request.Add("emailDate", attachmentVersion.emailDate.ToString());
            request.request.Add("lastModified", attachmentVersion.lastModified.ToString());
            request.request.Add("emailId", attachmentVersion.parent.emailId.ToString());
            request.request.Add("fileName", attachmentVersion.name);
            request.request.Add("fileSize", attachmentVersion.size.ToString());
            request.request.Add("fileChecksum", attachmentVersion.fileChecksum);

            // The file type comes from parent.extension when it is set, otherwise from the
            // extension of parent.name, with any leading dot removed. A name without an extension
            // yields "empty". For example, the name "report.pdf" gives "pdf".
            if (!string.IsNullOrEmpty(attachmentVersion.parent.extension))
            {
                String extension = attachmentVersion.parent.extension;
                if (String.IsNullOrEmpty(extension))
                {
                    extension = "empty";
                }
                if (extension.StartsWith(".")) { extension = extension.Substring(1); }
                request.request.Add("fileType", extension);
            }
            else
            {
                String extension = Path.GetExtension(attachmentVersion.parent.name);
                if (String.IsNullOrEmpty(extension))
                {
                    extension = "empty";
                }
                if (extension.StartsWith(".")) { extension = extension.Substring(1); }
                request.request.Add("fileType", extension);
            }

            request.request.Add("fileSeparator", "\\");
            string path = attachmentVersion.parent.path;

            // Removes the configured folder location from the path. Replace removes every
            // occurrence, not just the leading one. For example, the location C:\W and the path
            // C:\W\Inbox\a.txt give \Inbox\a.txt.
            if (Program.preferences.folderLocation != null && path.StartsWith(Program.preferences.folderLocation))
            {
                path = path.Replace(Program.preferences.folderLocation, "");
            }

            // Cuts the file name off the end, so \Inbox\a.txt becomes \Inbox\, and that value is
            // sent as both folderName and filePath.
            if (path.EndsWith(attachmentVersion.parent.name))
            {
                path = path.Substring(0, path.Length - attachmentVersion.parent.name.Length);
            }

            request.request.Add("folderName", path);
            request.request.Add("filePath", path);

            JArray arrayData = new JArray();
            // Each recipient's type is sent as its string form in lower case.
            foreach (AttachmentAddress addr in attachmentVersion.recipients)
            {
                JObject data = new JObject();
                data.Add("email", addr.email);
                data.Add("name", addr.name);
                data.Add("type", addr.type.ToString().ToLower());
           
                arrayData.Add(data);
            }

            request.request.Add("recipients", arrayData);
            request.request.Add("messageUid", attachmentVersion.messageUid.ToString());

            return request.toJson();
        }

        public override Object processResponse(WSResponse param)
        {
            // Without a file object the result is null. Otherwise a new Attachment is created
            // around the parsed version and given the version's name.
            if (param.response.ContainsKey("file"))
            {
                JObject file = (JObject)param.response["file"];
                Attachment attachment = new Welvera.Models.Attachment();
                AttachmentVersion attachmentVersion = new Welvera.Models.AttachmentVersion(attachment, file);
                attachment.name = attachmentVersion.name;
                return attachmentVersion;
            }

            return null;    
        }
    }
}
