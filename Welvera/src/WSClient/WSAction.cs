/*
 * Base class for the actions: subclasses turn positional arguments into JSON in buildRequest and
 * parse replies in processResponse. processRequest sends the built JSON through the
 * WebSocketClient. A manual-reset event lets a caller block until acknowledge is called.
 */
using System;
using WebSocketSharp;
using log4net;

namespace Welvera.WSClient
{

    public abstract class WSAction
    {
        protected ActionType type;
        protected WSRequest request;
        protected WebSocketClient ws;
       
        public WSAction(ActionType actionType, WebSocketClient wsClient)
        {
            type = actionType;
            ws = wsClient;    
        }

        protected abstract String buildRequest(params object[] list);

        /// <summary>
        /// Blocks until acknowledge is called. Nothing in this class resets the event, so after the
        /// first acknowledge every later wait returns at once.
        /// </summary>
        public void wait()
        {
            acknowledgementSignal.WaitOne();
        }

        public void acknowledge()
        {
            acknowledgementSignal.Set();
        }
        
        public void processRequest(params object[] list)
        {
            // When there is no client, the request is still built but not sent.
            String json = this.buildRequest(list);
            if (ws != null)
            {
                ws.send(json);
            } 
        }

        protected static bool checkValueExists(Newtonsoft.Json.Linq.JObject obj, String key)
        {
                if (obj[key] != null)
                {
                    return true;
                }

            return false;
        }
        public abstract Object processResponse(WSResponse param);
        protected System.Threading.ManualResetEvent acknowledgementSignal = new System.Threading.ManualResetEvent(false);
    }
}
