/*
 * A JSON-serialisable request or reply that shell client and server exchange as strings.
 */
using System;
using Welvera.Utils;

namespace Welvera.ShellCommunication{
    public class ShellAction
    {
        public String action { get; set; }
        public String message { get; set; }

        public String toJson() {
            return JSONUtils.encode(this);
        }
    }
}
