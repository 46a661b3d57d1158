/*
 * Holds a domain identifier plus a map of query histories keyed by K2xTypeId. UpdateHistory
 * creates a missing or null history entry on demand, sets the current query and keeps past
 * most-recent-first, dropping the last entry once ten are held.
 */
using Effidit;
using System.Collections.Generic;
using System.Windows;

namespace Effidit
{
    // Create with domain specialization:
    //   Scenario, Domain-specific K2P, K2Ts, K2S, K2X 

    public class DomainSpec
    {
        private DomainId id_;

        public ElsaRioOtherFnId other_fn_id;
        public K2xTypeId k2x_type;

        // History (of querying) Managenment 
        public Dictionary<K2xTypeId, KeywordHistory> k2x_history_map = new Dictionary<K2xTypeId, KeywordHistory>();

        public DomainSpec(DomainId id=DomainId.General)
        {
            id_ = id;
        }

        public DomainId Id()
        {
            return id_;
        }

        // ---------------------------------------
        //    History Update 
        public void UpdateHistory(K2xTypeId id, string query)
        {
            KeywordHistory h = null;
            if (!k2x_history_map.TryGetValue(id, out h) || h == null)
            {
                h = new KeywordHistory();
                k2x_history_map[id] = h;
            }
            if (h.past == null)
            {
                h.past = new List<string>();
            }
            int max_h = 10;
            // An empty or null query still becomes current but leaves past unchanged.
            h.current = query;
            if (!string.IsNullOrEmpty(query))
            {
                // Removing an existing copy first moves a repeated query to the front instead of
                // duplicating it; with past [a, b] and query b, past becomes [b, a].
                h.past.Remove(query);
                if (h.past.Count >= max_h)
                {
                    h.past.RemoveAt(h.past.Count - 1);
                }
                h.past.Insert(0, query);
            }
        }

        // --------------- END ------------------
    }
}
