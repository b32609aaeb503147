/*
 * Sends ShellAction requests as JSON over WCF net.tcp to a service on localhost port 8000 and
 * turns the replies into booleans or ShellAction objects. Each request-building method passes its
 * JSON through process, which opens a fresh channel factory and channel for that one call and
 * tears both down afterwards. It then decodes the reply. An empty or failed reply, one that won't
 * decode, and one whose message isn't "true" all count as failure: false from the boolean methods,
 * null from getAction. Errors are written to the Windows Application event log under the source
 * "Welvera".
 */
using System;
using System.ServiceModel;
using Welvera.Utils;

namespace Welvera.ShellCommunication {
    /// <summary>
    /// Holds no state, so every call stands alone and opens its own connection.
    /// </summary>
    public class ShellClient
    {        
        public ShellClient() {
        }

        /// <summary>
        /// Returns the server's raw reply string, or null if creating the channel, sending or
        /// receiving throws.
        /// </summary>
        private string process(string request) {
            ChannelFactory<IShellMessage> factory = null;
            IShellMessage channel = null;
            try {
                // The binding and address are fixed here, so the listening service needs a
                // compatible net.tcp binding on port 8000.
                factory = new ChannelFactory<IShellMessage>(new NetTcpBinding(), new EndpointAddress("net.tcp://localhost:8000"));
                channel = factory.CreateChannel();
                // The operation name keeps the contract's spelling "proccess".
                return channel.proccess(request);
            }
            catch (Exception e) {
                // Creating an event source needs administrative rights; without them the entry is
                // dropped, so that this handler still returns null.
                try {
                    string source = "Welvera";
                    if (!System.Diagnostics.EventLog.SourceExists(source))
                    {
                        System.Diagnostics.EventLog.CreateEventSource(source, "Application");
                    }
                    System.Diagnostics.EventLog.WriteEntry(source, e.ToString(), System.Diagnostics.EventLogEntryType.Error);
                }
                catch (Exception) {
                }

                return null;
            }
            finally
            {
                // Closing a faulted channel throws, so a faulted channel is aborted instead. The
                // factory is released after it.
                if (channel != null)
                if (((ICommunicationObject)channel).State != CommunicationState.Faulted)
                {
                    ((ICommunicationObject)channel).Close();
                }
                else
                {
                    ((ICommunicationObject)channel).Abort();
                }
                if (factory != null)
                {
                    factory.Abort();
                }
            }
             
        }

        /// <summary>
        /// The server answers "connect" with message "true" whenever it can decode the request, so
        /// this amounts to a reachability check.
        /// </summary>
        public bool isConnected() {
            try {
                ShellAction request = new ShellAction();
                request.action = "connect";
                request.message = "connect";

                String replyJson = process(request.toJson());
                // Null means the transport failed; an empty string is what the server returns for
                // a request it could not handle.
                if (String.IsNullOrEmpty(replyJson)) return false;

                ShellAction reply = JSONUtils.decode<ShellAction>(replyJson);
                if (reply == null) return false;
                if (!reply.message.Equals("true")) return false;

                return true;
            }
            catch (Exception e) {
                string source = "Welvera";
                if (!System.Diagnostics.EventLog.SourceExists(source))
                {
                    System.Diagnostics.EventLog.CreateEventSource(source, "Application");
                }
                System.Diagnostics.EventLog.WriteEntry(source, e.ToString(), System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// Asks the application whether path lies under its managed folder (or is that folder). The
        /// server compares whole folder names and ignores case.
        /// </summary>
        public bool isWelveraFolder(string path) {
            try {
                ShellAction request = new ShellAction();
                request.action = "folder";
                // The path is sent unchanged; the server appends a separator itself, so a trailing
                // separator makes no difference.
                request.message = path;

                String replyJson = process(request.toJson());
                if (String.IsNullOrEmpty(replyJson)) return false;

                ShellAction reply = JSONUtils.decode<ShellAction>(replyJson);
                if (reply == null) return false;
                // The server replies "false" when it has no folder root set or the path lies
                // outside it.
                if (!reply.message.Equals("true")) return false;

                return true;
            }
            catch (Exception e) {
                string source = "Welvera";
                if (!System.Diagnostics.EventLog.SourceExists(source))
                {
                    System.Diagnostics.EventLog.CreateEventSource(source, "Application");
                }
                System.Diagnostics.EventLog.WriteEntry(source, e.ToString(), System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// True exactly when getAction returns a reply, i.e. the reply decoded and carried message
        /// "true". The server answers file_versions, email_content, email_forward, email_reply and
        /// forward_to with an empty string, so those give false here.
        /// </summary>
        public bool execute(string action, string path) {
            ShellAction reply = getAction(action, path);
            if (reply == null) return false;
            return true;
        }

        /// <summary>
        /// Generic request: the path travels in the message field. The decoded reply is returned
        /// only when its message is "true"; for "versions" the reply is whatever the server's
        /// VersionsCallback produced.
        /// </summary>
        public ShellAction getAction(string action, string path) {
            try {
                ShellAction request = new ShellAction();
                request.action = action;
                request.message = path;

                String replyJson = process(request.toJson());
                // Null from process and "" from the server both stop here before anything is
                // logged.
                if (String.IsNullOrEmpty(replyJson)) return null;
                // Every non-empty raw reply is written to the event log with Error type before it
                // is decoded, unless the source can't be created (no administrative rights).
                try {
                    string source = "Welvera";
                    if (!System.Diagnostics.EventLog.SourceExists(source))
                    {
                        System.Diagnostics.EventLog.CreateEventSource(source, "Application");
                    }
                    System.Diagnostics.EventLog.WriteEntry(source, replyJson, System.Diagnostics.EventLogEntryType.Error);
                }
                catch (Exception) {
                }
                ShellAction reply = JSONUtils.decode<ShellAction>(replyJson);
                if (reply == null) return null;
                // A reply with any other message, such as "false", is treated the same as no
                // reply.
                if (!reply.message.Equals("true")) return null;

                return reply;
            }
            catch (Exception e) {
                string source = "Welvera";
                if (!System.Diagnostics.EventLog.SourceExists(source))
                {
                    System.Diagnostics.EventLog.CreateEventSource(source, "Application");
                }
                System.Diagnostics.EventLog.WriteEntry(source, e.ToString(), System.Diagnostics.EventLogEntryType.Error);
                return null;
            }
        }
    }
}
