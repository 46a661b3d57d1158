/*
 * Stores text snippets with remarks, tags and a time, keyed by a 64-bit value that
 * StringUtil.TextKey computes from the text, so two records with the same key cannot coexist. A
 * second dictionary, tag_index_, maps each trimmed tag fragment to the keys of the records
 * carrying it. AddInner extends that index one record at a time, while Load and Update rebuild it
 * from all records. Both dictionaries are read and changed only under lock(this). Add, Update,
 * BuildIndex and lookup by key do nothing, or return null, until the data is marked ready. The
 * smaller classes at the end hold window-request data, a set of web views and a combo-box filler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace Effidit {
  // Part of the implementation of a text snippet in the collection
  public class TextRecord {
    public string str;
    public string remarks;  // Used to support Browsing function
    public string tags;  // Used as index for reference page
    public DateTime time = DateTime.Now;  // Created time
    /// <summary>
    /// Score is never written to the file or compared, and Set resets it to 0.
    /// </summary>
    public float score;

    /// <summary>
    /// Copies text, remarks, tags and time from rec but sets score to 0 instead of copying it. The
    /// collection stores copies made this way, never the caller's object.
    /// </summary>
    public void Set(TextRecord rec) {
      str = rec.str;
      remarks = rec.remarks;
      tags = rec.tags;
      time = rec.time;
      score = 0;
    }

    /// <summary>
    /// Uses culture-sensitive, case-sensitive string.Compare, under which two nulls are equal but
    /// null and "" are not. Score is ignored, and time is compared only when include_time is true.
    /// </summary>
    public bool IsEqualTo(TextRecord rec, bool include_time = true) {
      return (string.Compare(str, rec.str) == 0
              && string.Compare(remarks, rec.remarks) == 0
              && string.Compare(tags, rec.tags) == 0
              && (!include_time || time.Equals(rec.time)));
    }

    /// <summary>
    /// Null remarks and tags are written as "". After a save and load, a record that had null
    /// remarks therefore no longer IsEqualTo its unsaved copy. The field order here must match
    /// Read.
    /// </summary>
    public void Write(BinaryWriter writer) {
      writer.Write(str);
      writer.Write(remarks == null ? "" : remarks);
      writer.Write(tags == null ? "" : tags);
      writer.Write(time.Ticks);
    }

    public void Read(BinaryReader reader) {
      str = reader.ReadString();
      remarks = reader.ReadString();
      tags = reader.ReadString();

      long ticks = reader.ReadInt64();
      // Only Ticks are stored, so the kind is set back to Local on reading.
      time = new DateTime(ticks, DateTimeKind.Local);
    }
  }

  /// <summary>
  /// Sort comparers: the text, remarks and tags ones ignore case, null sorts before any string, and
  /// each Greater form negates its Less form.
  /// </summary>
  class TextRecord_LessTime : IComparer<TextRecord> {
    public int Compare(TextRecord x, TextRecord y) {
      return x.time.CompareTo(y.time);
    }
  }

  class TextRecord_GreaterTime : IComparer<TextRecord> {
    public int Compare(TextRecord x, TextRecord y) {
      return -x.time.CompareTo(y.time);
    }
  }

  class TextRecord_LessStr : IComparer<TextRecord> {
    public int Compare(TextRecord x, TextRecord y) {
      return string.Compare(x.str, y.str, true);
    }
  }

  class TextRecord_GreaterStr : IComparer<TextRecord> {
    public int Compare(TextRecord x, TextRecord y) {
      return -string.Compare(x.str, y.str, true);
    }
  }

  class TextRecord_LessRemarks : IComparer<TextRecord> {
    public int Compare(TextRecord x, TextRecord y) {
      return string.Compare(x.remarks, y.remarks, true);
    }
  }

  class TextRecord_GreaterRemarks : IComparer<TextRecord> {
    public int Compare(TextRecord x, TextRecord y) {
      return -string.Compare(x.remarks, y.remarks, true);
    }
  }

  class TextRecord_LessTags : IComparer<TextRecord> {
    public int Compare(TextRecord x, TextRecord y) {
      return string.Compare(x.tags, y.tags, true);
    }
  }

  class TextRecord_GreaterTags : IComparer<TextRecord> {
    public int Compare(TextRecord x, TextRecord y) {
      return -string.Compare(x.tags, y.tags, true);
    }
  }

  // See also 随思录
  public class TextCollection : ITransactionDataTable {
    bool is_data_ready_ = false;
    /// <summary>
    /// Maps the text key to the stored copy of each record.
    /// </summary>
    Dictionary<UInt64, TextRecord> data_;
    /// <summary>
    /// Keys removed by Delete stay listed here until the index is rebuilt.
    /// </summary>
    Dictionary<string, List<UInt64>> tag_index_;
    int unsaved_updates_ = 0;

    public TextCollection(bool is_data_ready = false) {
      is_data_ready_ = is_data_ready;
      data_ = new Dictionary<UInt64, TextRecord>();
      tag_index_ = new Dictionary<string, List<UInt64>>();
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

    // @query can be empty. In this case, this function will return all items
    public List<TextRecord> Find(string query) {
      // No readiness check. A non-empty query matches a record when it occurs, ignoring case, in
      // the text, the remarks or the tags, tried in that order; "ABC" matches a record whose
      // remarks are "xabcx".
      string q = query.ToLower();

      List<TextRecord> rec_list = new List<TextRecord>();
      lock (this) {
        foreach (UInt64 key in data_.Keys) {
          TextRecord rec = null;
          if (data_.TryGetValue(key, out rec) && rec != null) {
            bool yes = true; // we may not have to filter by query
            if (!string.IsNullOrEmpty(query)) {
              StringComparison comparison = StringComparison.OrdinalIgnoreCase;
              yes = rec.str.IndexOf(query, comparison) >= 0;
              if (!yes) {
                yes = rec.remarks != null && rec.remarks.IndexOf(query, comparison) >= 0;
              }
              if (!yes) {
                yes = rec.tags != null && rec.tags.IndexOf(query, comparison) >= 0;
              }
            }
            if (yes) {
              rec_list.Add(rec);
            }
          }
        }
      }
      return rec_list;
    }

    // Return items with the same text tag
    public List<TextRecord> FindByTag(string tag) {
      // The tag must equal a stored fragment exactly, including case. An unknown tag gives null
      // rather than an empty list, and keys whose record is gone are skipped.
      List<TextRecord> rec_list = null;
      lock (this) {
        List<UInt64> key_list = null;
        if (tag_index_.TryGetValue(tag, out key_list) && key_list != null) {
          rec_list = new List<TextRecord>();
          foreach (UInt64 key in key_list) {
            TextRecord rec = null;
            if (data_.TryGetValue(key, out rec) && rec != null) {
              rec_list.Add(rec);
            }
          }
        }
      }
      return rec_list;
    }

    /// <summary>
    /// Only the first query word is used, as an exact tag lookup: "poem spring" returns the records
    /// tagged "poem" and ignores "spring". Returns null for a query with no words or for an unknown
    /// tag.
    /// </summary>
    public List<TextRecord> Search(string query_str) {
      List<TextRecord> rec_list = null;
      NaiveSearch.Query q = new NaiveSearch.Query(query_str);
      if (q.WordList.Count <= 0) {
        return null;
      }

      lock (this) {
        List<UInt64> key_list = null;
        string key = q.WordList[0];
        if (tag_index_.TryGetValue(key, out key_list) && key_list != null) {
          rec_list = new List<TextRecord>();
          foreach (UInt64 k in key_list) {
            TextRecord rec = null;
            if (data_.TryGetValue(k, out rec) && rec != null) {
              rec_list.Add(rec);
            }
          }
        }
      }
      return rec_list;
    }

    /// <summary>
    /// The count rises even when AddInner skips a record whose key already exists.
    /// </summary>
    public void Add(TextRecord rec) {
      if (!IsDataReady()) {
        return; // no-op
      }
      lock (this) {
        AddInner(rec);
        ++unsaved_updates_;
      }
    }

    /// <summary>
    /// Each list item adds one to the count, whether it was stored or skipped.
    /// </summary>
    public void Add(List<TextRecord> text_list) {
      if (!IsDataReady()) {
        return; // no-op
      }
      lock (this) {
        foreach (TextRecord rec in text_list) {
          AddInner(rec);
          ++unsaved_updates_;
        }
      }
    }

    /// <summary>
    /// Returns the record as it was before the change when its text keeps the same key; the tag
    /// index follows the change.
    /// </summary>
    public TextRecord Update(UInt64 text_key, TextRecord rec) {
      // Returns r1, the object stored under text_key. When the new text keeps that key, r1 has
      // already been overwritten with rec; otherwise it is the removed record with its old values.
      // Returns null when the data is not ready or the key is absent, though in the latter case
      // the count still rises.
      if (!IsDataReady()) {
        return null; // no-op
      }
      TextRecord new_rec = null;
      lock (this) {
        new_rec = UpdateInner(text_key, rec);
        ++unsaved_updates_;
      }
      return new_rec;
    }

    /// <summary>
    /// Removes records from data_ only, with no readiness check. Their keys stay in tag_index_, but
    /// FindByTag and Search skip them because data_ no longer holds them. The count rises by the
    /// list length, even for absent keys.
    /// </summary>
    public void Delete(List<UInt64> key_list) {
      lock (this) {
        foreach (UInt64 key in key_list) {
          data_.Remove(key);
        }
        unsaved_updates_ += key_list.Count;
      }
    }

    public TextRecord Find(UInt64 text_key) {
      TextRecord rec = null;
      if (!IsDataReady()) {
        return null;
      }
      lock (this) {
        TextRecord r = null;
        rec = (data_.TryGetValue(text_key, out r) && r != null) ? r : null;
      }
      return rec;
    }

    /// <summary>
    /// The index is rebuilt inside the same lock as the load, so no reader sees loaded records
    /// without their tag entries. Records are added to what data_ already holds, and the count is
    /// reset even when loading fails.
    /// </summary>
    public bool Load(string dir, string file_name) {
      TransactionDataBlock block = new TransactionDataBlock();
      bool ok = block.Init(dir, file_name);
      string path = block.GetFilePathForLoading();
      if (ok && !string.IsNullOrEmpty(path)) {
        lock (this) {
          ok = LoadFromFile(path);
          unsaved_updates_ = 0;
          BuildIndexInner();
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

    private void AddInner(TextRecord rec) {
      // A record whose key is already present is skipped, so the first record stored for a key
      // keeps its remarks and tags.
      UInt64 key = StringUtil.TextKey(rec.str);
      TextRecord r1 = null;
      if (!data_.TryGetValue(key, out r1) || r1 == null) {
        TextRecord r = new TextRecord();
        r.Set(rec);
        data_.Add(key, r);
        // Only the new record's tags are added; the rest of the index is left as it is.
        AddToIndex(r, key);
      }
    }

    public void BuildIndex() {
      if (!IsDataReady()) {
        return; // no-op
      }
      lock (this) {
        BuildIndexInner();
      }
    }

    private void BuildIndexInner() {
      // Clearing first lets a full rebuild drop the keys of deleted or rekeyed records.
      tag_index_.Clear();
      foreach (UInt64 key in data_.Keys) {
        TextRecord rec = null;
        if (data_.TryGetValue(key, out rec) && rec != null) {
          AddToIndex(rec, key);
        }
      }
    }

    private void AddToIndex(TextRecord rec, UInt64 key) {
      // Tags are split on ',' and ';' and trimmed, so "a; b" indexes "a" and "b"; null tags count
      // as empty, and an empty fragment is indexed under "".
      string[] tag_fragment_array = (rec.tags ?? "").Split(",;".ToArray());
      foreach (string t in tag_fragment_array) {
        string tag = t.Trim();
        List<UInt64> key_list = null;
        if (!tag_index_.TryGetValue(tag, out key_list) || key_list == null) {
          key_list = new List<UInt64>();
          tag_index_.Add(tag, key_list);
        }
        // A fragment repeated within one record adds its key twice, so tags "a; a" make
        // FindByTag("a") return that record twice.
        key_list.Add(key);
      }
    }

    /// <summary>
    /// ComputeKey uses the same TextKey as AddInner, so an edit that keeps the key updates the
    /// record in place. Otherwise the old entry is removed and a copy goes under the new key.
    /// Either way the whole index is rebuilt, which costs a pass over all records.
    /// </summary>
    private TextRecord UpdateInner(UInt64 text_key, TextRecord rec) {
      TextRecord r1 = null;
      if (data_.TryGetValue(text_key, out r1) && r1 != null) {
        UInt64 new_key = ComputeKey(rec.str);
        if (text_key == new_key) {
          r1.Set(rec);  // Overwrite the old one
        } else {
          TextRecord new_rec = new TextRecord();
          new_rec.Set(rec);
          data_.Remove(text_key);
          // a record that already holds the new text is replaced by the edited one
          data_[new_key] = new_rec;
        }
        BuildIndexInner();
      }
      return r1;
    }

    /// <summary>
    /// Keys are not stored in the file but recomputed from each text. A repeated key makes
    /// Dictionary.Add throw; the catch returns false, and the records read before it stay loaded.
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
                TextRecord rec = new TextRecord();
                rec.Read(reader);
                UInt64 key = ComputeKey(rec.str);
                data_.Add(key, rec);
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
    /// Layout: a uint header of 0, a uint count, then each record as TextRecord.Write lays it out,
    /// in dictionary enumeration order. LoadFromFile reads the count back as an Int32. Any
    /// exception makes the result false.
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
            TextRecord rec = null;
            foreach (UInt64 key in data_.Keys) {
              if (data_.TryGetValue(key, out rec)) {
                rec.Write(writer);
              }
            }
          }
        }
      } catch (Exception) {
        ok = false;
      }
      return ok;
    }

    public static UInt64 ComputeKey(string str) {
      return StringUtil.TextKey(str);
    }

    // These are example sentences from Reference UI and Browsing UI
    public static List<TextRecord> ExampleSentences_Zh() {
      List<TextRecord> rec_list = new List<TextRecord>();
      TextRecord rec = null;

      rec = new TextRecord();
      rec.str = "Α α Β β Γ γ Δ δ Ε ε Ζ ζ Η η Θ θ Ι ι Κ κ Λ λ Μ μ Ν ν Ξ ξ Ο ο Π π Ρ ρ Σ σ/ς Τ τ Υ υ Φ φ Χ χ Ψ ψ Ω ω";
      rec.tags = "希腊字母; xlzm; Greek letter; Greek letters; #0";
      rec_list.Add(rec);

      rec = new TextRecord();
      rec.str = "您好，请问有什么可以帮到您？";
      rec.tags = "#1; 欢迎语";
      rec_list.Add(rec);

      rec = new TextRecord();
      rec.str = string.Format("{0}\n{1}", "大江东去，浪淘尽，千古风流人物。故垒西边，人道是：三国周郎赤壁。乱石穿空，惊涛拍岸，卷起千堆雪。江山如画，一时多少豪杰。",
                                          "遥想公瑾当年，小乔初嫁了，雄姿英发。羽扇纶巾，谈笑间，樯橹灰飞烟灭。故国神游，多情应笑我，早生华发。人生如梦，一尊还酹江月。");
      rec.remarks = "念奴娇·赤壁怀古 --苏轼";
      rec.tags = "念奴娇; 赤壁怀古; 苏轼; 诗词; 古诗词; 宋词";
      rec_list.Add(rec);

      rec = new TextRecord();
      rec.str = string.Format("{0}\n{1}\n{2}\n{3}", "风急天高猿啸哀，渚清沙白鸟飞回。",
                                                    "无边落木萧萧下，不尽长江滚滚来。",
                                                    "万里悲秋常作客，百年多病独登台。",
                                                    "艰难苦恨繁霜鬓，潦倒新停浊酒杯。");
      rec.remarks = "登高 --杜甫";
      rec.tags = "登高; 杜甫; 诗词; 古诗词; 唐诗";
      rec_list.Add(rec);

      rec = new TextRecord();
      rec.str = string.Format("{0}{1}{2}{3}{4}",
                                    "虽然我一见便知道是闰土，但又不是我这记忆上的闰土了。",
                                    "他身材增加了一倍；先前的紫色的圆脸，已经变作灰黄，而且加上了很深的皱纹；",
                                    "眼睛也像他父亲一样，周围都肿得通红，这我知道，在海边种地的人，终日吹着海风，大抵是这样的。",
                                    "他头上是一顶破毡帽，身上只一件极薄的棉衣，浑身瑟索着；",
                                    "手里提着一个纸包和一支长烟管，那手也不是我所记得的红活圆实的手，却又粗又 笨而且开裂，像是松树皮了。");
      rec.remarks = "《少年闰土》--鲁迅";
      rec.tags = "外貌描写; wmmx; 少年闰土; 闰土; 鲁迅";
      rec_list.Add(rec);

      rec = new TextRecord();
      rec.str = string.Format("{0}", "再看看宝钗形容，只见脸若银盆，眼似水杏，唇不点而红，眉不画而翠，比林黛玉另具一种妩媚风流");
      rec.remarks = "《红楼梦》第二十八回 --曹雪芹";
      rec.tags = "外貌描写; wmmx; 薛宝钗; 宝钗; 曹雪芹";
      rec_list.Add(rec);

      return rec_list;
    }
  } // TextCollection

  /// <summary>
  /// Holds a request id and its argument strings, with no logic of its own.
  /// </summary>
  public class WindowRequest {
    private WindowRequestId id_;
    private List<string> arguments_;

    public WindowRequestId Id { get => id_; set => id_ = value; }
    public List<string> Arguments { get => arguments_; set => arguments_ = value; }
  }

  /// <summary>
  /// Each web view is constructed as soon as the group is.
  /// </summary>
  public class WebViewGroup {
    public WebViewEx ElsarioMain = new WebViewEx();
    public WebViewEx PrefixIrResults = new WebViewEx();
    public WebViewEx PrefixGenResults = new WebViewEx();
    public WebViewEx ErrorCorrection = new WebViewEx();
    public WebViewEx Polishing = new WebViewEx();
    public WebViewEx TextGraphResults = new WebViewEx();
    public WebViewEx BilingualDictResults = new WebViewEx();
    public WebViewEx KeywordIrResults = new WebViewEx();
    public WebViewEx KeywordMyTextResults = new WebViewEx();
    public WebViewEx KeywordGenResults = new WebViewEx();
    public WebViewEx DocSearch = new WebViewEx();
    public WebViewEx AdvResults = new WebViewEx();
  }

  // Elsario request-response UI
  public class ElsaRioShowingState {
    public bool is_showing = false;
    public float ratio = 0.3f;
  };

  // Utilities for building and managing window UI.
  public class WindowUtil {
    /// <summary>
    /// A null history, or a null current or past, leaves the box with empty text and no items.
    /// Items is cleared first so that repeated calls do not pile up entries.
    /// </summary>
    public static void PopulateComboBox(ComboBox combo_box,
                                        KeywordHistory history) {
      string current = history == null ? "" : history.current;
      int past_count = (history == null || history.past == null) ?
                       0 : history.past.Count;
      combo_box.Items.Clear();
      combo_box.Text = (current == null) ? "" : current;
      if (past_count > 0) {
        foreach (string item in history.past) {
          combo_box.Items.Add(item);
        }
      }
    }
  }
}
