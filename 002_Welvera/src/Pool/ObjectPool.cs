using System;
using Welvera.Imap;
using Welvera.Models;

namespace Welvera.Pool
{
    public class ObjectPool
    {
        public ObjectPool(EmailAddress email, int nrConnections, int maxNrConnections, bool idle, string typeOfPoolAsStringForLogging) { throw new NotImplementedException(); }
        public void CleanAll() { throw new NotImplementedException(); }
        public IMAPConnection Get() { throw new NotImplementedException(); }
        public IMAPConnection Get(bool a, ObjectPool fallback, bool b) { throw new NotImplementedException(); }
        public void Release(IMAPConnection c) { throw new NotImplementedException(); }
    }
}
