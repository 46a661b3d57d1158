using System;
using System.Collections.Generic;
using System.Collections.Specialized;     //StringCollection
using System.IO;
using System.Linq;
using System.Runtime.Caching;

namespace Effidit
{
	/// <summary>
	/// Sorts by score descending: a higher score compares as smaller, so List.Sort puts it first
	/// and equal scores compare as 0.
	/// </summary>
	public class SymbolImeItem : IComparable<SymbolImeItem>
	{
		public string str;                          // displayed and inserted String
		public string ext_str;                      // inserted String when ctrl key is pressed down
		public int score;

		public int CompareTo(SymbolImeItem other)
		{
			// Reads other.score with no null check, so sorting a list that holds a null item
			// throws.
			if ( score >= other.score )
				return score > other.score ? -1 : 0;
			return 1;
		}
	};

	// 本地的联想数据
	public class CloudImeData
	{
		public CloudImeConfig config;
		public DirectoryInfo UpdateDir;
		public Dictionary<char, List<SymbolImeItem>> symbol_data;
		public Dictionary<string, List<SymbolImeItem>> ext_symbol_data;
		public ImeAdjustmentData adjustment_data;

		public TextPointerRange text_range = new TextPointerRange();
		public OffsetRange offset_range = new OffsetRange(0, 0);
	};

	//类 -- 提供联想写作数据管理。与界面无关，属于逻辑层
	public class ElsaRioData
	{
		public bool is_in_auto_suggestion;
		public bool is_showing_auto_suggestion;
		public SuggestionType suggestion_type;
		public TranslationLangTable translation_lang_table;
		public WebPageData translation_data;
		public WebPageData poetry_data;
		public WebPageData lyrics_data;
		public MessageQueue message_queue;
		private DirectoryInfo error_check_dir_;
		private DirectoryInfo text_collection_dir_;

		//初始化
		public bool Init(ConfigData config, CloudImeConfig ime_config, MessageQueue msg_queue)
		{
			var ok = true;

			// ime is assigned by its field initializer, so it already exists here even though it
			// is declared at the end of the class.
			ime.config = ime_config;
			this.message_queue = msg_queue;

			// caching related
			pinyin_for_caching_.Add("d");
			pinyin_for_caching_.Add("l");

			// 初始化 ime 相关变量
			// 增量数据会定期写入当前配置下的 UpdateDir 中的 delta.dat
			ime.UpdateDir = new DirectoryInfo(config.UserAppDir + "/ime");
			if (!ime.UpdateDir.Exists)
			{
				ime.UpdateDir.Create();    // create the directory
			}

			error_check_dir_ = new DirectoryInfo(config.UserAppDir + "/error_checking");
			if (!error_check_dir_.Exists)
			{
				error_check_dir_.Create();
			}

			text_collection_dir_ = new DirectoryInfo(config.UserAppDir + "/text_collection");
			if (!text_collection_dir_.Exists)
			{
				text_collection_dir_.Create();
			}

			// 读取系统符号
			var symbol_file_path = config.ConfigDir + "/private/ime_symbol.txt";
			// LoadSymbolData returns an empty dictionary when the file is missing or unreadable,
			// so startup goes on without symbols.
			ime.symbol_data = LoadSymbolData(symbol_file_path);
			// Must run after symbol_data is loaded, because the extended table shares the same
			// list instances.
			ime.ext_symbol_data = ExtendSymbolData(ime.symbol_data);

			// init the management of web translation
			translation_lang_table = new TranslationLangTable();
			translation_lang_table.Init();

			// This is always true, since no step above sets ok to false.
			return ok;
		}


		//主要业务接口
		//要么在联想写作状态，要么完成执行了某个联想写作动作，回到了文本状态

		public bool IsInIme()
		{
			return is_in_auto_suggestion && suggestion_type == SuggestionType.Ime;
		}

		public bool IsZhIme()
		{
			return IsInIme() && ime.config.is_zh_ime;
		}

		public bool IsEnIme()
		{
			return IsInIme() && false == ime.config.is_zh_ime;
		}


		// caching


		public List<string> PinyinForCaching // intended to be read-only
		{
			get { return pinyin_for_caching_; }
		}


		/// <summary>
		/// A sliding expiration means each read through GetCachedImeResponse pushes the eviction
		/// time forward by expiring_span.
		/// </summary>
		public void AddImeToCache(string pinyin, StdResponse res, TimeSpan expiring_span)
		{
			// if the cache already contains the same key,
			// remove the old one and add the new one.
			if (ime_cache_.Get(pinyin) != null)
				ime_cache_.Remove(pinyin);

			var policy = new CacheItemPolicy
			{
				SlidingExpiration = expiring_span
			};

			// MemoryCache.Default is process-wide, so these keys share space with any other user
			// of the default cache.
			ime_cache_.Add(pinyin, res, policy);
		}


		public StdResponse GetCachedImeResponse(string pinyin)
		{
			// Returns null when the entry has expired or the key was never added.
			return ime_cache_.Get(pinyin) as StdResponse;
		}

		/// <summary>
		/// Each line holds tab-separated fields: a single key character, the inserted string, the
		/// ctrl string (empty means reuse the first string) and the score. Lines with fewer than
		/// four fields or a longer key are skipped.
		/// </summary>
		public Dictionary<char, List<SymbolImeItem>> LoadSymbolData(string file_path)
		{
			var dict = new Dictionary<char, List<SymbolImeItem>>();
			// A bad score stops parsing at that line, but the entries already read are kept and
			// still sorted below.
			try
			{
				// 从文本导入 ime 中的符号规则数据
				var contents = File.ReadAllLines(file_path, System.Text.Encoding.UTF8);
				var split_char = new char[] { '\t' };
				foreach ( var line in contents )
				{
					var split_strs = line.Split(split_char);
					if ( split_strs.Length >= 4 && split_strs[0].Length == 1 )
					{
						var key = split_strs[0][0];          // require len = 1
						var item = new SymbolImeItem();
						item.str = split_strs[1];
						item.ext_str = split_strs[2] != "" ? split_strs[2] : item.str; // use old str if the ext pair is empty
						item.score = Convert.ToInt32(split_strs[3]);
						if ( !dict.TryGetValue(key, out List<SymbolImeItem> list) )
						{
							list = new List<SymbolImeItem>();
							list.Add(item);
							dict.Add(key, list);
						}
						else
						{
							list.Add(item);
						}
					}
				}
			}
			catch ( Exception )
			{
				// failing to load the data is considered non-fatal
				// do nothing
			}

			// always sort each list by the weight (score)
			foreach ( var l in dict.Values )
				l.Sort();

			return dict;
		}

		public void ImeUpdate()
		{
			// The @ prefix on an identifier does nothing; UpdateDir is turned into a string here.
			var delta_path = @ime.UpdateDir + "/delta.dat";
			var is_one_pinyin_phrase_only = true;
			// Runs only when new phrases exist; Size returns 0 while the data is not ready.
			if ( ime.adjustment_data.Size(is_one_pinyin_phrase_only) > 0 )
			{
				// We could not read all phrases into memory because there are too many phrases
				// Append new phrase updates to a delta file "delta.dat"
				// Merge the delta file into the saved data, and then empty the delta file
				var file_block = new TransactionDataBlock();
				file_block.Init(ime.UpdateDir.FullName, "adjustment.dat");
				
				// append to existing pinyin phrase data
				{
					// FetchDelta clears the in-memory delta, so these phrases now live only in
					// delta.dat until the merge below succeeds.
					var phrases = ime.adjustment_data.FetchDelta();
					ImeAdjustmentData.AppendItemsToFile(delta_path, phrases);

					// Check the file size and determine whether to save
					var delta_file = new FileInfo(delta_path);
					// Merging only after the delta file passes 256 bytes batches small updates
					// across calls. Until then, entries keep piling up in delta.dat.
					if ( delta_file.Length > 256 ) // something has been written according to my tests
					{
						var loaded_data = new ImeAdjustmentData(true);
						var ok = true;

						// Load data from file
						var file_for_loading = file_block.GetFilePathForLoading();
						// No saved file yet means the merge starts from an empty table.
						if ( !string.IsNullOrEmpty(file_for_loading) )
							ok = loaded_data.Load(file_for_loading);

						// Append new data from delta file
						if ( ok )
							ok = loaded_data.AppendFromFile(delta_file.FullName);
						
						// Save data
						if ( ok )
							ok = file_block.SaveText(loaded_data);

						// Empty the delta file
						if ( ok )
							using ( var stream = File.Open(delta_file.FullName, FileMode.Truncate) )
							{
								// truncated by opening
							}
					}
				}
			}
		}
		
		// handling sentence marking
		public ErrorIgnoreTable ErrorIgnoreTable
		{
			get { return error_ignore_table_; }
		}
		
		public ManagedWordTable MyWordDict
		{
			get { return my_word_dict_; }
		}

		public TextCollection MyTextCollection
		{
			get { return my_text_collection_; }
		}
		
		
		public bool LoadErrorIgnoreTable()
		{
			var ok = error_ignore_table_.Load(error_check_dir_.FullName, "error_ignore.dat");
			// Data is marked ready even when loading fails, so Add still works on an empty table
			// and a later save overwrites the file.
			error_ignore_table_.SetDataReady(true);
			return ok;
		}
		
		public bool SaveErrorIgnoreTable(bool if_has_update = true)
		{
			var ok = true;
			// With if_has_update false, the table is saved even when no updates are pending.
			if ( !if_has_update || error_ignore_table_.UnsavedUpdates() > 0 )
				ok = error_ignore_table_.Save(error_check_dir_.FullName, "error_ignore.dat");
			return ok;
		}

		public bool LoadMyWordDict()
		{
			// The word list shares the error_checking folder with the ignore table, but uses its
			// own file name.
			var ok = my_word_dict_.Load(error_check_dir_.FullName, "words.dat");
			my_word_dict_.SetDataReady(true);
			return ok;
		}

		public bool SaveMyWordDict(bool if_has_update = true)
		{
			var ok = true;
			if ( !if_has_update || my_word_dict_.UnsavedUpdates() > 0 )
				ok = my_word_dict_.Save(error_check_dir_.FullName, "words.dat");
			return ok;
		}

		public bool LoadMyTextCollection()
		{
			var ok = my_text_collection_.Load(text_collection_dir_.FullName, "my_text.dat");
			my_text_collection_.SetDataReady(true);
			return ok;
		}

		public bool SaveMyTextCollection(bool if_has_update = true)
		{
			var ok = true;
			if ( !if_has_update || my_text_collection_.UnsavedUpdates() > 0 )
				ok = my_text_collection_.Save(text_collection_dir_.FullName, "my_text.dat");
			return ok;
		}

		/// <summary>
		/// Maps each symbol string to the whole candidate list of a key character that offers it.
		/// When a string appears under several keys, the longest list wins, and a tie keeps the
		/// first one met.
		/// </summary>
		Dictionary<string, List<SymbolImeItem>> ExtendSymbolData(Dictionary<char, List<SymbolImeItem>> symbol_data)
		{
			var new_dict = new Dictionary<string, List<SymbolImeItem>>();
			foreach ( var kv_pair in symbol_data )
			{
				var list = kv_pair.Value;
				foreach ( var item in list )
				{
					var key = item.str;
					if ( new_dict.TryGetValue(key, out List<SymbolImeItem> existing_list) )
					{
						// special case: Chinese quotation
						if ( list.Count > existing_list.Count )
							new_dict[key] = list;
					}
					else
					{
						new_dict.Add(key, list);
					}
				}
			}
			return new_dict;
		}


		/// <summary>
		/// Exercises cache replacement and sliding expiry with a 2 s window: reads after 1 s keep
		/// the entry alive, and after a 3.5 s pause it has expired.
		/// </summary>
		public void Test()
		{
			var res = new StdResponse();
			var new_item = new StdResponseItem();
			new_item.text = "R1";
			res.item_list.Add(new_item);

			var span = new TimeSpan(0, 0, 2);
			var key = "de";
			AddImeToCache(key, res, span);
			System.Threading.Thread.Sleep(1001);

			GetCachedImeResponse(key);

			res = new StdResponse();
			new_item = new StdResponseItem();
			new_item.text = "R2";
			res.item_list.Add(new_item);
			AddImeToCache(key, res, span);

			System.Threading.Thread.Sleep(1001);
			GetCachedImeResponse(key);

			System.Threading.Thread.Sleep(3501);
			GetCachedImeResponse(key);

			// system has cleared cached Item
			System.Threading.Thread.Sleep(1001);
			GetCachedImeResponse(key);
		}

		public CloudImeData ime = new CloudImeData();

		private ErrorIgnoreTable error_ignore_table_ = new ErrorIgnoreTable(false);
		private ManagedWordTable my_word_dict_ = new ManagedWordTable(false);
		private TextCollection my_text_collection_ = new TextCollection(false);

		// caching
		private List<string> pinyin_for_caching_ = new List<string>();
		private MemoryCache ime_cache_ = MemoryCache.Default;
	};
}
