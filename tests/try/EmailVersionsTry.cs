// Try by hand behind the licence check: two mails bringing plan.txt go into a fresh mailbox of the
// loopback dovecot (tests/start-hosts.sh), the pools get IMAPConnections logged in here, one scan
// fills the folder, the second mail's file is made the newer version of the first (as the server
// would list it), and Recently Received Files opens: its row menu opens View Email, Reply, Forward
// and File Versions. Sending stops at MailMan's licence check. Build and run with
// try-email-versions.sh.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using MailKit;
using MailKit.Net.Imap;
using MimeKit;
using Welvera.Cache;
using Welvera.DB;
using Welvera.Imap;
using Welvera.Models;

class EmailVersionsTry
{
    [STAThread]
    static void Main(string[] args)
    {
        log4net.Config.BasicConfigurator.Configure();
        // As Program.Main does.
        Application.ThreadException += (sender, e) => MessageBox.Show(e.Exception.Message, "Error");
        EmailAddress email = new EmailAddress { id = 78, email = "try" + DateTime.Now.Ticks + "@welvera.test", password = "welvera-test", smptName = "127.0.0.1", smptPort = 25, ssl = false };
        using (ImapClient client = new ImapClient())
        {
            client.ServerCertificateValidationCallback = (s, c, h, e) => true;
            client.Connect("127.0.0.1", 993, true);
            client.Authenticate(email.email, email.password);
            client.Inbox.Append(Mail(email, "Plan, first draft", "<p>Hello,</p><p>here is the <b>first draft</b> of the plan.</p><p>Ann</p>", "the plan, first draft"));
            client.Inbox.Append(Mail(email, "Plan, final", "<p>Hello,</p><p>the <b>final</b> plan is attached.</p><p>Ann</p>", "the plan, final"));
            client.Disconnect(true);
        }

        Type program = typeof(ImapOperations).Assembly.GetType("Welvera.Program");
        program.GetProperty("preferences").SetValue(null, new Preferences { folderLocation = args[0], username = email.email });
        program.GetProperty("wsClient").SetValue(null, new Welvera.WSClient.WebSocketClient("ws://127.0.0.1:9/none"));
        PropertyInfo appIcon = program.GetProperty("appIcon");
        appIcon.SetValue(null, Activator.CreateInstance(appIcon.PropertyType));
        Directory.CreateDirectory(Preferences.PathToSettingsFolder());
        SQLiteCreateTables.getInstance();
        DataCache.emails.add(email);
        foreach (string name in new[] { "Bob Brown <bob@example.org>", "Bea Black <bea@example.org>", "Carl <carl@example.org>" })
        {
            MailboxAddress a = MailboxAddress.Parse(name);
            DataCache.recipients.add(new Recipient { email = a.Address, name = a.Name });
        }

        // Behind the check: the connections are made here, through the stand-in.
        foreach (Pools.PoolType type in Enum.GetValues(typeof(Pools.PoolType)))
        {
            Chilkat.Imap imap = new Chilkat.Imap { Ssl = true, Port = 993, PeekMode = true };
            Console.WriteLine("connect: " + (imap.Connect("127.0.0.1") && imap.Login(email.email, email.password)));
            Pools.getPool(type).addEmail(email, type.ToString());
            Pools.getPool(type).getConnection(email.id.ToString()).Release(new IMAPConnection(email) { imap = imap });
        }
        new ImapOperations().scan_synchronous(email);

        Attachment plan = DataCache.files.getAll().Single(a => a.getCurrentVersion().messageUid == 1);
        Attachment second = DataCache.files.getAll().Single(a => a != plan);
        AttachmentVersion older = plan.getCurrentVersion(), newer = second.getCurrentVersion();
        older.id = 101;
        newer.id = 102;
        newer.parent = plan;
        newer.name = plan.name;
        plan.addVersion(newer);
        plan.resetCurrentVersion();
        older.currentVersion = true;
        File.Delete(second.AbsolutPath());
        DataCache.files.Clear();
        DataCache.files.add(plan);
        Console.WriteLine("file: " + plan.AbsolutPath() + ", " + plan.versions.Count + " versions");

        Application.Run(new Welvera.Views.FmReceivedFiles());
    }

    static MimeMessage Mail(EmailAddress to, string subject, string html, string planText)
    {
        MimeMessage message = new MimeMessage();
        message.From.Add(new MailboxAddress("Ann Sender", "ann@example.org"));
        message.To.Add(new MailboxAddress("Me", to.email));
        message.To.Add(new MailboxAddress("Bob Brown", "bob@example.org"));
        message.Cc.Add(new MailboxAddress("Carl", "carl@example.org"));
        message.Subject = subject;
        BodyBuilder body = new BodyBuilder { HtmlBody = "<html><body>" + html + "</body></html>" };
        body.Attachments.Add("plan.txt", Encoding.UTF8.GetBytes(planText));
        message.Body = body.ToMessageBody();
        return message;
    }
}
