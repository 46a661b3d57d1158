/*
 * Keeps a set of words, each stamped with a time, in a dictionary keyed by the lowercased text, so
 * words differing only in case collapse to one entry. Every read or change of the dictionary and
 * counters happens under lock(this). Add and Find do nothing, or return null, until the
 * constructor flag or SetDataReady(true) marks the data ready, while Search and Delete skip that
 * check. Load reads the binary file that a TransactionDataBlock picks and resets the
 * unsaved-update count; Save hands the table to the block's SaveText and clears the count only on
 * success. The comparer classes order word lists by time or by text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace Effidit {
  //-----------------------------------------------------------------------------
  // This is like Sogou input's 个人设置
  public class ManagedWord {
    public string str;
    /// <summary>
    /// Defaults to the moment the object is created; Read replaces it with the stored ticks.
    /// </summary>
    public DateTime time = DateTime.Now;

    /// <summary>
    /// Writes a length-prefixed string followed by the 64-bit tick count; Read must consume the
    /// fields in this same order.
    /// </summary>
    public void Write(BinaryWriter writer) {
      writer.Write(str);
      writer.Write(time.Ticks);
    }

    public void Read(BinaryReader reader) {
      str = reader.ReadString();

      long ticks = reader.ReadInt64();
      // Only Ticks are stored, so the kind is set back to Local on reading.
      time = new DateTime(ticks, DateTimeKind.Local);
    }
  }

  /// <summary>
  /// Sort comparers: the text ones ignore case, and each Greater form negates its Less form, for
  /// example to list the newest words first.
  /// </summary>
  class ManagedWord_LessTime : IComparer<ManagedWord> {
    public int Compare(ManagedWord x, ManagedWord y) {
      return x.time.CompareTo(y.time);
    }
  }

  class ManagedWord_GreaterTime : IComparer<ManagedWord> {
    public int Compare(ManagedWord x, ManagedWord y) {
      return -x.time.CompareTo(y.time);
    }
  }

  class ManagedWord_LessStr : IComparer<ManagedWord> {
    public int Compare(ManagedWord x, ManagedWord y) {
      return string.Compare(x.str, y.str, true);
    }
  }

  class ManagedWord_GreaterStr : IComparer<ManagedWord> {
    public int Compare(ManagedWord x, ManagedWord y) {
      return -string.Compare(x.str, y.str, true);
    }
  }

  public class ManagedWordTable : ITransactionDataTable {
    bool is_data_ready_ = false;
    /// <summary>
    /// The key is word.str.ToLower(), while the stored value keeps the original casing.
    /// </summary>
    Dictionary<string, ManagedWord> data_;
    /// <summary>
    /// Counts changes since the last Load or successful Save.
    /// </summary>
    int unsaved_updates_ = 0;

    public ManagedWordTable(bool is_data_ready = false) {
      is_data_ready_ = is_data_ready;
      data_ = new Dictionary<string, ManagedWord>();
    }

    public bool IsDataReady() {
      bool yes = false;
      lock (this) {
        yes = is_data_ready_;
      }
      return yes;
    }

    public int UnsavedUpdates() {
      int n = 0;
      lock (this) {
        n = unsaved_updates_;
      }
      return n;
    }

    public void SetDataReady(bool is_data_ready) {
      lock (this) {
        is_data_ready_ = is_data_ready;
      }
    }

    public int Size() {
      int size = 0;
      lock (this) {
        size = data_.Count;
      }
      return size;
    }

    /// <summary>
    /// An empty query returns every word. Matching runs against the lowercased keys, so the query
    /// "Cat" finds a stored "Concatenate".
    /// </summary>
    public List<ManagedWord> Search(string query) {
      string q = query.ToLower();
      // Get all words that contain q
      List<ManagedWord> list = new List<ManagedWord>();
      lock (this) {
        foreach (string key in data_.Keys) {
          bool yes = true;
          if (!string.IsNullOrEmpty(q)) {
            yes = key.IndexOf(q) >= 0;
          }
          if (yes) {
            ManagedWord managed_word = null;
            if (data_.TryGetValue(key, out managed_word)) {
              list.Add(managed_word);
            }
          }
        }
      }
      return list;
    }

    public void Add(ManagedWord word) {
      // Not efficient, while this function will be called rarely.
      List<ManagedWord> list = new List<ManagedWord>();
      list.Add(word);
      Add(list);
    }

    /// <summary>
    /// A word whose lowercased text is already stored is skipped and not counted: adding "Hello"
    /// when "hello" exists keeps the first entry and its time.
    /// </summary>
    public void Add(List<ManagedWord> words) {
      if (!IsDataReady()) {
        return; // no-op
      }
      lock (this) {
        foreach (ManagedWord word in words) {
          string key = word.str.ToLower();
          ManagedWord managed_word = null;
          if (!data_.TryGetValue(key, out managed_word)) {
            data_.Add(key, word);
            ++unsaved_updates_;
          }
        }
      }
    }

    /// <summary>
    /// The count rises by the list length, even for keys that were not present.
    /// </summary>
    public void Delete(List<string> key_list) {
      lock (this) {
        foreach (string key in key_list) {
          data_.Remove(key.ToLower());
        }
        unsaved_updates_ += key_list.Count;
      }
    }

    public ManagedWord Find(string key) {
      ManagedWord managed_word = null;
      if (!IsDataReady()) {
        return null;
      }
      string k = key.ToLower();
      lock (this) {
        ManagedWord w = null;
        if (data_.TryGetValue(k, out w)) {
          managed_word = w;
        }
      }
      return managed_word;
    }

    /// <summary>
    /// The count is reset even when LoadFromFile fails, and loaded words are added to whatever the
    /// dictionary already holds.
    /// </summary>
    public bool Load(string dir, string file_name) {
      TransactionDataBlock block = new TransactionDataBlock();
      bool ok = block.Init(dir, file_name);
      string path = block.GetFilePathForLoading();
      if (ok && !string.IsNullOrEmpty(path)) {
        lock (this) {
          ok = LoadFromFile(path);
          unsaved_updates_ = 0;
        }
      }
      return ok;
    }

    public bool Save(string dir, string file_name) {
      TransactionDataBlock block = new TransactionDataBlock();
      bool ok = block.Init(dir, file_name);
      if (ok) {
        lock (this) {
          ok = block.SaveText(this);
          if (ok) {
            unsaved_updates_ = 0;
          }
        }
      }
      return ok;
    }

    /// <summary>
    /// A repeated lowercased word makes Dictionary.Add throw; the catch returns false, and the
    /// words read before it stay in the table.
    /// </summary>
    private bool LoadFromFile(string file_path) {
      bool ok = true;
      if (!File.Exists(file_path)) {
        return false;
      } else {
        try {
          using (var stream = File.Open(file_path, FileMode.Open)) {
            using (var reader = new BinaryReader(stream, Encoding.UTF8, false)) {
              // Skip the header
              reader.ReadUInt32();
              int n = reader.ReadInt32();
              for (int i = 0; i < n; ++i) {
                ManagedWord w = new ManagedWord();
                w.Read(reader);
                data_.Add(w.str.ToLower(), w);
              }
            }
          }
        } catch (Exception) {
          ok = false;
        }
      }
      return ok;
    }

    /// <summary>
    /// Layout: a uint header of 0, a uint count, then each word in dictionary enumeration order.
    /// LoadFromFile reads the count back as an Int32. Any exception makes the result false.
    /// </summary>
    public bool WriteText(string file_path) {
      bool ok = true;
      try {
        using (var stream = File.Open(file_path, FileMode.OpenOrCreate, FileAccess.Write)) {
          using (var writer = new BinaryWriter(stream, Encoding.UTF8, false)) {
            // Header
            uint header = 0;
            writer.Write(header);
            // Count
            uint n = (uint)data_.Count;
            writer.Write(n);
            ManagedWord w = null;
            foreach (string key in data_.Keys) {
              if (data_.TryGetValue(key, out w)) {
                w.Write(writer);
              }
            }
          }
        }
      } catch (Exception) {
        ok = false;
      }
      return ok;
    }
  }

} // Effidit
