using System;

namespace Welvera.ShellCommunication {
    /// <summary>
    /// Carries the argument of a shell request (a path, or a JSON list of paths) to the handlers of
    /// ShellServer's events.
    /// </summary>
    public class CallbackEventArgs : EventArgs {
        public String message { get; private set; }

        public CallbackEventArgs(String message) {
            this.message = message;
        }
    }
}
