/*
 * Hosts the receiving end of the shell channel: a WCF contract with one string-in, string-out
 * operation and a service that decodes each request as a ShellAction and dispatches on its action.
 * "connect" and "folder" are answered here with a ShellAction whose message is "true" or "false".
 * "versions" goes to the static VersionsCallback, whose string is returned unchanged. Five other
 * actions raise matching static events with the request message and reply with an empty string.
 * The folder root and all handlers are static, so assignments apply to every service instance.
 */
using System;
using System.IO;
using System.ServiceModel;
using Welvera.Utils;

namespace Welvera.ShellCommunication{
    /// <summary>
    /// Shared by the client's ChannelFactory&lt;IShellMessage&gt; and this service; the argument is
    /// a JSON ShellAction and the result a JSON string or "".
    /// </summary>
    [ServiceContract]
	public interface IShellMessage {
		[OperationContract]
        string proccess(string name);
	}

    public class ShellServer : IShellMessage{
        /// <summary>
        /// Root used by "folder" queries; while it is null or empty, every such query is answered
        /// "false".
        /// </summary>
        public static String welveraFolder { get; set; }
        public delegate String GetVersions(String message);
        /// <summary>
        /// Its return value is sent back as the whole reply, and the client decodes it as
        /// ShellAction JSON.
        /// </summary>
        public static GetVersions VersionsCallback = null;
        
        /// <summary>
        /// Handlers receive the request's message wrapped in CallbackEventArgs, with the service
        /// instance as sender.
        /// </summary>
        public static event EventHandler<CallbackEventArgs> EmailContentCallback;
        /// <summary>
        /// With no subscribers the message is dropped, and the client still gets "".
        /// </summary>
        internal void FireEmailContentCallback(string message)
        {
            if (EmailContentCallback == null)
                return;
            EmailContentCallback(this, new CallbackEventArgs(message));
        }

        public static event EventHandler<CallbackEventArgs> FileVersionsCallback;
        internal void FireFileVersionsCallback(string message)
        {
            if (FileVersionsCallback == null)
                return;
            FileVersionsCallback(this, new CallbackEventArgs(message));
        }

        public static event EventHandler<CallbackEventArgs> ForwardToCallback;
        internal void FireForwardToCallback(string message)
        {
            if (ForwardToCallback == null)
                return;
            ForwardToCallback(this, new CallbackEventArgs(message));
        }

        public static event EventHandler<CallbackEventArgs> ReplyCallback;
        internal void FireReplyCallback(string message)
        {
            if (ReplyCallback == null)
                return;
            ReplyCallback(this, new CallbackEventArgs(message));
        }

        public static event EventHandler<CallbackEventArgs> ForwardCallback;
        internal void FireForwardCallback(string message)
        {
            if (ForwardCallback == null)
                return;
            ForwardCallback(this, new CallbackEventArgs(message));
        }

        public String proccess(String msg) {
            try {
                ShellAction request = JSONUtils.decode<ShellAction>(msg);
                // An undecodable request gets "", which the client treats as no reply.
                if (request == null) return "";

                if("connect".Equals(request.action)){
                    ShellAction reply = new ShellAction();
                    reply.action = "connect";
                    reply.message = "true";
                    return reply.toJson();
                }

                if("folder".Equals(request.action)){
                    ShellAction reply = new ShellAction();
                    reply.action = "folder";
                    if (String.IsNullOrEmpty(welveraFolder)) {
                        reply.message = "false";
                        return reply.toJson();
                    }

                    // The root itself or a path beneath it, with the separator appended so that
                    // "C:\Database\x" is not under "C:\Data"; case is ignored, as Windows paths do.
                    String root = welveraFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    // Example: root "C:\Data\" trims to "C:\Data" and becomes "C:\Data\"; request
                    // "c:\data" becomes "c:\data\", matches ignoring case, and the reply is
                    // "true".
                    if ((request.message + Path.DirectorySeparatorChar).StartsWith(root, StringComparison.OrdinalIgnoreCase)){
                        reply.message = "true";
                    }
                    else {
                        reply.message = "false";
                    }
                    return reply.toJson();
                }
                if ("versions".Equals(request.action))
                {
                    // Returns directly, so this action never reaches the empty reply at the end.
                    return VersionsCallback(request.message);
                }
                // Actions matching none of these branches raise no event and fall through to the
                // empty reply.
                if ("file_versions".Equals(request.action))
                {
                    FireFileVersionsCallback(request.message);
                }
                else if ("email_content".Equals(request.action))
                {
                    FireEmailContentCallback(request.message);
                }
                else if ("email_forward".Equals(request.action))
                {
                    FireForwardCallback(request.message);
                }
                else if ("email_reply".Equals(request.action))
                {
                    FireReplyCallback(request.message);
                }
                else if ("forward_to".Equals(request.action))
                {
                    FireForwardToCallback(request.message);
                }

                // Event-raising and unknown actions reply with "", which the client's getAction
                // reads as failure.
                return "";
            }
            catch (Exception e) {
                // Exceptions are logged and answered with "", so the client receives an empty
                // reply instead of a fault.
                string source = "Welvera";
                if (!System.Diagnostics.EventLog.SourceExists(source))
                {
                    System.Diagnostics.EventLog.CreateEventSource(source, "Application");
                }
                System.Diagnostics.EventLog.WriteEntry(source, e.ToString(), System.Diagnostics.EventLogEntryType.Error);
                return "";
            }
        }
    }
}
