/*
 * Turns a query string into a list of words separated by spaces, which TextCollection.Search uses
 * for its tag lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaiveSearch {
  public class Query {
    public List<string> WordList { get { return word_list_; } }

    private List<string> word_list_ = new List<string>();

    public Query(string query_str = null) {
      Set(query_str);
    }

    public void Clear() {
      word_list_.Clear();
    }

    /// <summary>
    /// Splits on ' ' only, so "  a  b " gives ["a","b"], but a tab between words keeps them as one
    /// word. Returns false, with the list cleared, for null, empty or all-space input.
    /// </summary>
    public bool Set(string query_str) {
      Clear();
      if (string.IsNullOrEmpty(query_str)) {
        return false;
      }
      var parts = query_str.Split(" ".ToArray());
      foreach (var part in parts) {
        string p = part.Trim();
        if (!string.IsNullOrEmpty(p)) {
          word_list_.Add(p);
        }
      }
      return word_list_.Count > 0;
    }
  }

  public class NaiveIndexer {

  }
}
