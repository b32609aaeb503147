using System;
using System.ServiceModel;
using Welvera.Utils;

namespace Welvera.ShellCommunication {
    public class ShellClient
    {        
        public ShellClient() {
        }

        /// <summary>
        /// Opens a fresh channel for every call. Any failure is logged to the Application event log
        /// and turns into null, so callers treat null and empty alike as "no answer".
        /// </summary>
        private string process(string str) {
            ChannelFactory<IShellMessage> cf = null;
            IShellMessage channel = null;
            try {
                cf = new ChannelFactory<IShellMessage>(new NetTcpBinding(), new EndpointAddress("net.tcp://localhost:8000"));
                channel = cf.CreateChannel();
                string res = channel.proccess(str);
                return res;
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
                if (cf != null)
                {
                    cf.Abort();
                }
            }
             
        }

        /// <summary>
        /// True only when the application answers the "connect" probe with message "true". A
        /// refused connection, an empty reply or an undecodable reply all give false.
        /// </summary>
        public bool isConnected() {
            try {
                ShellAction a = new ShellAction();
                a.action = "connect";
                a.message = "connect";

                String res = process(a.toJson());
                if (String.IsNullOrEmpty(res)) return false;

                ShellAction sr = JSONUtils.decode<ShellAction>(res);
                if (sr == null) return false;
                // A reply whose message is null throws here and is caught below, which also yields
                // false.
                if (!sr.message.Equals("true")) return false;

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
                ShellAction a = new ShellAction();
                a.action = "folder";
                a.message = path;

                String res = process(a.toJson());
                if (String.IsNullOrEmpty(res)) return false;

                ShellAction sr = JSONUtils.decode<ShellAction>(res);
                if (sr == null) return false;
                if (!sr.message.Equals("true")) return false;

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
        /// Succeeds only when getAction returns a reply, meaning the server answered with message
        /// "true".
        /// </summary>
        public bool execute(string action, string path) {
            ShellAction res = getAction(action, path);
            if (res == null) return false;
            return true;
        }

        /// <summary>
        /// Sends any action with path as its argument. Only a reply whose message is exactly "true"
        /// is returned; anything else becomes null.
        /// </summary>
        public ShellAction getAction(string action, string path) {
            try {
                ShellAction a = new ShellAction();
                a.action = action;
                a.message = path;

                String res = process(a.toJson());
                if (String.IsNullOrEmpty(res)) return null;
                // Every non-empty raw reply is written to the event log with Error type before it
                // is decoded, unless the source can't be created (no administrative rights).
                try {
                    string source = "Welvera";
                    if (!System.Diagnostics.EventLog.SourceExists(source))
                    {
                        System.Diagnostics.EventLog.CreateEventSource(source, "Application");
                    }
                    System.Diagnostics.EventLog.WriteEntry(source, res, System.Diagnostics.EventLogEntryType.Error);
                }
                catch (Exception) {
                }
                ShellAction sr = JSONUtils.decode<ShellAction>(res);
                if (sr == null) return null;
                if (!sr.message.Equals("true")) return null;

                return sr;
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
