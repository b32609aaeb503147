/*
 * Status part of a response: a code and message pair that toJson serializes through
 * JSONUtils.encode.
 */
using System;
using Welvera.Utils;

namespace Welvera.WSClient
{
    public class Status
    {
        public String code
        {
            get;
            set;
        }
        public String message
        {
            get;
            set;
        }
        public string toJson()
        {
            return JSONUtils.encode(this);
        }
    }
}
