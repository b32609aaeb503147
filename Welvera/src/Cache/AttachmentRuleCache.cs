/*
 * Holds attachment rules in a dictionary keyed by the decimal string of each rule's id, so adding
 * a rule with an existing id replaces it. Clear, add, get, remove and getById lock on the
 * dictionary; Count and getAll do not, and getAll hands out the live dictionary rather than a
 * copy.
 */
using System;
using System.Collections.Generic;
using Welvera.Models;

namespace Welvera.Cache
{
    public class AttachmentRuleCache
    {
        private Dictionary<string, AttachmentRule> rules = new Dictionary<string, AttachmentRule>();

        public int Count
        {
            get { return rules.Count; } 
        }
        
        public void Clear()
        {
            lock (rules)
            {
                rules.Clear();
            }
        }

        public void add(AttachmentRule rule)
        {
            lock (rules)
            {
                if (rules.ContainsKey(rule.id.ToString()))
                {
                    rules.Remove(rule.id.ToString());
                }
                rules.Add(rule.id.ToString(), rule);
            }
        }

        public AttachmentRule get(String key)
        {
            lock (rules)
            {
                if (rules.ContainsKey(key))
                {
                    return rules[key];
                }
                return null;
            }
        }

        public bool remove(String key)
        {
            lock (rules)
            {
                return rules.ContainsKey(key) && rules.Remove(key);
            }
        }

        public Dictionary<string, AttachmentRule> getAll()
        {
            return rules;
        }

        public AttachmentRule getById(String ids)
        {
            // long.Parse throws on non-numeric text before the lock is taken; the lookup then
            // scans values by id instead of using the string key, so "007" still finds the rule
            // stored under "7".
            long id = long.Parse(ids);
            lock (rules)
            {
                foreach (KeyValuePair<string, AttachmentRule> pair in rules)
                {
                    if (pair.Value.id == id)
                    {
                        return pair.Value;
                    }
                }
            }
            return null;
        }
    
    }
}
