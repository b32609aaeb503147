/*
 * Base for outgoing requests, holding the request dictionary of named parameters.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Welvera.WSClient
{
    public abstract class WSRequest : WSMessage
    {
        public Dictionary<String, Object> request
        {
            get;
            set;
        }

        public WSRequest()
        {
            // Created up front so subclasses and callers can Add entries directly.
            request = new Dictionary<string, object>();
        }

    }
}
