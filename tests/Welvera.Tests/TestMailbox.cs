using System.Linq;
using System.Text;
using MailKit;
using MailKit.Net.Imap;
using MimeKit;
using Welvera.Imap;
using Welvera.Models;
using Xunit;

namespace Welvera.Tests
{
    /// <summary>
    /// Mailboxes on the loopback dovecot of tests/start-hosts.sh (any user, password "welvera-test").
    /// </summary>
    internal static class TestMailbox
    {
        public const string Host = "127.0.0.1";

        /// <summary>
        /// What IMAPConnection.Connect does after the licence check, done through the stand-in.
        /// </summary>
        public static IMAPConnection Connected(EmailAddress email)
        {
            // PeekMode keeps fetches from setting \Seen, so appended mails stay unread between
            // tests.
            Chilkat.Imap imap = new Chilkat.Imap { Ssl = true, Port = 993, PeekMode = true };
            // On failure the assertion message carries Chilkat's LastErrorText.
            Assert.True(imap.Connect(Host) && imap.Login(email.email, "welvera-test"), imap.LastErrorText);
            return new IMAPConnection(email) { imap = imap };
        }

        /// <summary>
        /// A mail from Ann Sender to the mailbox, Cc carl@example.org, with the files attached.
        /// </summary>
        public static void Append(EmailAddress email, string mailbox, string subject, string messageId, params (string name, string text)[] files)
        {
            MimeMessage message = new MimeMessage();
            message.From.Add(new MailboxAddress("Ann Sender", "ann@example.org"));
            message.To.Add(new MailboxAddress("Me", email.email));
            message.Cc.Add(new MailboxAddress("", "carl@example.org"));
            message.Subject = subject;
            // Only a non-null messageId is written, so null leaves the header as the new message
            // already has it.
            if (messageId != null)
            {
                message.MessageId = messageId;
            }
            BodyBuilder body = new BodyBuilder { TextBody = "see attached" };
            foreach (var file in files)
            {
                body.Attachments.Add(file.name, Encoding.UTF8.GetBytes(file.text));
            }
            message.Body = body.ToMessageBody();
            using (ImapClient client = new ImapClient())
            {
                client.ServerCertificateValidationCallback = (s, c, h, e) => true;
                client.Connect(Host, 993, true);
                client.Authenticate(email.email, "welvera-test");
                IMailFolder root = client.GetFolder(client.PersonalNamespaces[0]);
                IMailFolder folder = mailbox == "INBOX" ? client.Inbox
                    : root.GetSubfolders().FirstOrDefault(f => f.Name == mailbox) ?? root.Create(mailbox, true);
                folder.Append(message);
                // Passing true sends LOGOUT before the client is disposed.
                client.Disconnect(true);
            }
        }
    }
}
