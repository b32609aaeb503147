// Stand-in for the commercial Chilkat mail library (not served by any registry): Chilkat.Email over
// MimeKit. An email fetched by Imap carries the header fields "ckx-imap-uid" (the UID) and
// "ckx-imap-internaldate" (the server's INTERNALDATE, "dd-MMM-yyyy HH:mm:ss +zzzz").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;

namespace Chilkat
{
    public class Email
    {
        private readonly MimeMessage message;
        private string textBody;
        private string htmlBody;
        private readonly List<MimeEntity> attachments = new List<MimeEntity>();

        public Email()
        {
            message = new MimeMessage();
        }

        /// <summary>
        /// Wraps a message read from a server: its text and HTML bodies and every part that is an
        /// attachment or names a file.
        /// </summary>
        internal Email(MimeMessage fetched)
        {
            message = fetched;
            textBody = fetched.TextBody;
            htmlBody = fetched.HtmlBody;
            foreach (MimeEntity part in fetched.BodyParts)
            {
                MimePart mimePart = part as MimePart;
                if (part is MessagePart || (mimePart != null && (mimePart.IsAttachment || mimePart.FileName != null)))
                {
                    attachments.Add(part);
                }
            }
        }

        public string LastErrorText { get; private set; }

        public string Subject
        {
            get { return message.Subject; }
            set { message.Subject = value; }
        }

        /// <summary>
        /// The plain-text body.
        /// </summary>
        public string Body
        {
            get { return textBody; }
            set { textBody = value; }
        }

        /// <summary>
        /// The Date header's time (UTC); now when the mail has none.
        /// </summary>
        public DateTime EmailDate
        {
            get { return message.Headers[HeaderId.Date] != null ? message.Date.UtcDateTime : DateTime.UtcNow; }
        }

        /// <summary>
        /// "Name &lt;address&gt;" (or the address alone).
        /// </summary>
        public string From
        {
            get { return message.From.ToString(); }
            set
            {
                message.From.Clear();
                try
                {
                    message.From.AddRange(InternetAddressList.Parse(value));
                }
                catch (ParseException ex)
                {
                    LastErrorText = "From: " + ex.Message;
                }
            }
        }

        /// <summary>
        /// Replaces the sender's address and keeps the name.
        /// </summary>
        public string FromAddress
        {
            set
            {
                MailboxAddress old = message.From.Mailboxes.FirstOrDefault();
                message.From.Clear();
                message.From.Add(new MailboxAddress(old != null ? old.Name : null, value));
            }
        }

        public bool AddTo(string friendlyName, string emailAddress) { return AddAddress(message.To, friendlyName, emailAddress); }
        public bool AddCC(string friendlyName, string emailAddress) { return AddAddress(message.Cc, friendlyName, emailAddress); }
        public bool AddBcc(string friendlyName, string emailAddress) { return AddAddress(message.Bcc, friendlyName, emailAddress); }

        private bool AddAddress(InternetAddressList list, string friendlyName, string emailAddress)
        {
            try
            {
                list.Add(new MailboxAddress(friendlyName, emailAddress));
                return true;
            }
            catch (Exception ex)
            {
                LastErrorText = "AddAddress: " + ex.Message;
                return false;
            }
        }

        public int NumTo { get { return message.To.Mailboxes.Count(); } }
        public int NumCC { get { return message.Cc.Mailboxes.Count(); } }
        public int NumBcc { get { return message.Bcc.Mailboxes.Count(); } }

        /// <summary>
        /// The recipient as "Name &lt;address&gt;", or the address alone when it has no name.
        /// </summary>
        public string GetTo(int index) { return AddressAt(message.To, index); }
        public string GetCC(int index) { return AddressAt(message.Cc, index); }
        public string GetBcc(int index) { return AddressAt(message.Bcc, index); }

        private static string AddressAt(InternetAddressList list, int index)
        {
            MailboxAddress address = list.Mailboxes.ElementAtOrDefault(index);
            return address == null ? null : address.ToString();
        }

        /// <summary>
        /// The unfolded value of the first header field of that name (any case), or null.
        /// </summary>
        public string GetHeaderField(string fieldName)
        {
            return message.Headers[fieldName];
        }

        internal void SetHeaderField(string fieldName, string value)
        {
            message.Headers[fieldName] = value;
        }

        public bool HasHtmlBody() { return htmlBody != null; }

        public string GetHtmlBody() { return htmlBody; }

        public void SetHtmlBody(string html) { htmlBody = html; }

        public int NumAttachments { get { return attachments.Count; } }

        public string GetAttachmentFilename(int index)
        {
            if (index < 0 || index >= attachments.Count)
            {
                return null;
            }
            MimePart part = attachments[index] as MimePart;
            if (part != null)
            {
                return part.FileName;
            }
            return attachments[index].ContentDisposition != null ? attachments[index].ContentDisposition.FileName : null;
        }

        /// <summary>
        /// The decoded content of an attachment (an attached message as its MIME text), or null.
        /// </summary>
        public byte[] GetAttachmentData(int index)
        {
            if (index < 0 || index >= attachments.Count)
            {
                LastErrorText = "GetAttachmentData: no attachment at index " + index;
                return null;
            }
            using (MemoryStream data = new MemoryStream())
            {
                MimePart part = attachments[index] as MimePart;
                if (part != null)
                {
                    part.Content.DecodeTo(data);
                }
                else
                {
                    ((MessagePart)attachments[index]).Message.WriteTo(data);
                }
                return data.ToArray();
            }
        }

        /// <summary>
        /// Attaches a file; returns its content type, or null (see LastErrorText) when it cannot be
        /// read.
        /// </summary>
        public string AddFileAttachment(string path)
        {
            try
            {
                MimePart part = new MimePart(MimeTypes.GetMimeType(path))
                {
                    Content = new MimeContent(new MemoryStream(File.ReadAllBytes(path))),
                    ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                    ContentTransferEncoding = ContentEncoding.Base64,
                    FileName = Path.GetFileName(path)
                };
                attachments.Add(part);
                return part.ContentType.MimeType;
            }
            catch (Exception ex)
            {
                LastErrorText = "AddFileAttachment: " + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Sets (replaces) a header field of the attachment's MIME part.
        /// </summary>
        public void AddAttachmentHeader(int index, string fieldName, string fieldValue)
        {
            if (index < 0 || index >= attachments.Count)
            {
                LastErrorText = "AddAttachmentHeader: no attachment at index " + index;
                return;
            }
            attachments[index].Headers[fieldName] = fieldValue;
        }

        /// <summary>
        /// The message to send: the headers with a body built from the text, the HTML and the
        /// attachments.
        /// </summary>
        internal MimeMessage ToMimeMessage()
        {
            BodyBuilder body = new BodyBuilder { TextBody = textBody, HtmlBody = htmlBody };
            foreach (MimeEntity attachment in attachments)
            {
                body.Attachments.Add(attachment);
            }
            message.Body = body.ToMessageBody();
            return message;
        }
    }
}
