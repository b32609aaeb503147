// Try by hand behind the licence check: puts mail with attachments into a fresh mailbox of the
// loopback dovecot (tests/start-hosts.sh), hands the program's pools an IMAPConnection whose
// Chilkat.Imap this program connected and logged in itself, runs one scan and lists the folder.
// Build and run with try-imap-scan.sh.
using System;
using System.IO;
using System.Text;
using MailKit;
using MailKit.Net.Imap;
using MimeKit;
using Welvera.Cache;
using Welvera.DB;
using Welvera.Imap;
using Welvera.Models;

class ImapScanTry
{
    static void Main(string[] args)
    {
        log4net.Config.BasicConfigurator.Configure();
        string folder = args[0];
        EmailAddress email = new EmailAddress { id = 77, email = "try" + DateTime.Now.Ticks + "@welvera.test", password = "welvera-test" };
        using (ImapClient client = new ImapClient())
        {
            client.ServerCertificateValidationCallback = (s, c, h, e) => true;
            client.Connect("127.0.0.1", 993, true);
            client.Authenticate(email.email, email.password);
            IMailFolder work = client.GetFolder(client.PersonalNamespaces[0]).Create("Work", true);
            client.Inbox.Append(Mail(email, "Quarterly figures", ("report.pdf", "%PDF report"), ("notes.txt", "notes")));
            work.Append(Mail(email, "Plan", ("plan.txt", "the plan")));
            client.Disconnect(true);
        }

        // The program's own part: preferences, database, its mailbox, its (unconnected) server client.
        Type program = typeof(ImapOperations).Assembly.GetType("Welvera.Program");
        program.GetProperty("preferences").SetValue(null, new Preferences { folderLocation = folder });
        program.GetProperty("wsClient").SetValue(null, new Welvera.WSClient.WebSocketClient("ws://127.0.0.1:9/none"));
        Directory.CreateDirectory(Preferences.PathToSettingsFolder());
        SQLiteCreateTables.getInstance();
        DataCache.emails.add(email);

        // Behind the check: the connection is made here, through the stand-in, not by IMAPConnection.Connect.
        Chilkat.Imap imap = new Chilkat.Imap { Ssl = true, Port = 993, PeekMode = true };
        Console.WriteLine("connect: " + (imap.Connect("127.0.0.1") && imap.Login(email.email, email.password)));
        Pools.getPool().addEmail(email, "download");
        Pools.getPool().getConnection(email.id.ToString()).Release(new IMAPConnection(email) { imap = imap });

        new ImapOperations().scan_synchronous(email);

        foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
        {
            Console.WriteLine("file: " + file + " (" + new FileInfo(file).Length + " bytes)");
        }
        foreach (Attachment att in DataCache.files.getAll())
        {
            Console.WriteLine("cached: " + att.AbsolutPath() + " id " + att.id + " md5 " + att.getCurrentVersion().fileChecksum);
        }
        Environment.Exit(0);
    }

    static MimeMessage Mail(EmailAddress to, string subject, params (string name, string text)[] files)
    {
        MimeMessage message = new MimeMessage();
        message.From.Add(new MailboxAddress("Ann Sender", "ann@example.org"));
        message.To.Add(new MailboxAddress("Me", to.email));
        message.Subject = subject;
        BodyBuilder body = new BodyBuilder { TextBody = "see attached" };
        foreach (var file in files)
        {
            body.Attachments.Add(file.name, Encoding.UTF8.GetBytes(file.text));
        }
        message.Body = body.ToMessageBody();
        return message;
    }
}
