using System.Collections.Generic;
using Welvera.Models;

namespace Welvera.Cache
{
    /// <summary>
    /// Addresses the user has mailed with, unique by address (ignoring case); a later entry for the
    /// same address replaces the earlier one.
    /// </summary>
    public class RecipientCache
    {
        private List<Recipient> recipients = new List<Recipient>();

        public void add(Recipient r)
        {
            if (r == null || r.email == null)
            {
                return;
            }
            lock (recipients)
            {
                int index = recipients.FindIndex(x => x.email.ToLower() == r.email.ToLower());
                if (index >= 0)
                {
                    recipients[index] = r;
                }
                else
                {
                    recipients.Add(r);
                }
            }
        }

        public void addAll(List<Recipient> r)
        {
            foreach (Recipient recipient in r)
            {
                add(recipient);
            }
        }

        /// <summary>
        /// A copy, so callers can enumerate it without holding the lock.
        /// </summary>
        public List<Recipient> getAll()
        {
            lock (recipients)
            {
                return new List<Recipient>(recipients);
            }
        }
    }
}
