using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Welvera.WSClient
{
    /// <summary>
    /// Base for requests and responses. Requests send action lowercased; WSResponse sends the enum
    /// name unchanged.
    /// </summary>
    public abstract class WSMessage
    {

        /// <summary>
        /// Action enum
        /// </summary>
        public ActionType action
        {
            get;
            set;
        }

        /// <summary>
        /// To Json method
        /// </summary>
        /// <returns>return Json string</returns>
        public abstract String toJson();
    }
}
