/*
 * Keeps, for each sentence, the grammar or spelling errors the user chose to ignore, keyed by a
 * 64-bit key that StringUtil.TextKey derives from the sentence text. ErrorIgnoreTable guards its
 * dictionary and counters with lock(this), and Add and Find do nothing until SetDataReady(true) is
 * called after loading. Load and Save go through a TransactionDataBlock, and Save passes the table
 * itself to block.SaveText while holding the lock. The file is binary: a uint header, an entry
 * count, then for each entry its key followed by the fields that SentenceIgnoredError.Write emits.
 * unsaved_updates_ counts edits since the last load or successful save, so callers can skip saving
 * when nothing changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;

namespace Effidit
{
	public class ErrorText
	{
		public UInt64 text_key;
	};

	public class ErrorIgnoreItem
	{
		public int offset;          // offset index
		public int len;
		public int type;            // enum
		public string target;       // target text, it could be different from the current one

		/// <summary>
		/// Two items match when offset, len and type are equal and their targets are equal, with a
		/// null target counted as "" so that a record still matches after a save and reload.
		/// </summary>
		public override bool Equals(object obj)
		{
			if ( null == obj || !GetType().Equals(obj.GetType()) )
				return false;

			var item = (ErrorIgnoreItem)obj;
			// a null target is saved as "", so the two are the same target
			return offset == item.offset && len == item.len && type == item.type
				   && string.Equals(this.target ?? "", item.target ?? "");
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Kept consistent with Equals because a null or empty target adds 0, and unchecked
				// lets the sum wrap instead of throwing; for example, offset 1, len 2, type 3 and
				// an empty target give 912673 + 18818 + 291 = 931782.
				return 912673*offset + 9409*len + 97*type + (string.IsNullOrEmpty(target) ? 0 : target.GetHashCode());
			}
		}
	};
	
	class ErrorIgnoreItem_LessOffset : IComparer<ErrorIgnoreItem>
	{
		/// <summary>
		/// Orders by offset alone, so items at the same offset compare equal whatever their len,
		/// type or target.
		/// </summary>
		public int Compare(ErrorIgnoreItem x, ErrorIgnoreItem y)
		{
			if ( x.offset != y.offset )
				return x.offset < y.offset ? -1 : 1;
			return 0;
		}
	}

	public class SentenceIgnoredError
	{
		public string str;
		public List<ErrorIgnoreItem> error_list = new List<ErrorIgnoreItem>();
		public DateTime time = DateTime.Now;

		/// <summary>
		/// Read must consume the fields in exactly this order; note that the record's single time
		/// value is written again after every item, not once per record.
		/// </summary>
		public void Write(BinaryWriter writer)
		{
			writer.Write(str);
			writer.Write(error_list.Count);
			foreach ( var item in error_list )
			{
				writer.Write(item.offset);
				writer.Write(item.len);
				writer.Write(item.type);
				// A null target is written as an empty string.
				var target = item.target == null ? "" : item.target;
				writer.Write(target);
				writer.Write(time.Ticks);
			}
		}

		public bool Read(BinaryReader reader)
		{
			str = reader.ReadString();
			var len = reader.ReadInt32();
			for ( int i = 0; i < len; i += 1 )
			{
				var item = new ErrorIgnoreItem();
				item.offset = reader.ReadInt32();
				item.len = reader.ReadInt32();
				item.type = reader.ReadInt32();
				item.target = reader.ReadString();
				var ticks = reader.ReadInt64();
				// Each item's ticks overwrite time, so the record keeps the value read last; with
				// zero items, time stays at the moment the object was constructed.
				time = new DateTime(ticks, DateTimeKind.Local);
				error_list.Add(item);
			}
			return true;
		}

	};

	class SentenceIgnoredErrorTimeComparer : IComparer<SentenceIgnoredError>
	{
		public int Compare(SentenceIgnoredError x, SentenceIgnoredError y)
		{
			// Negating the comparison sorts the newest record first.
			return -x.time.CompareTo(y.time);
		}
	}

	public class ErrorIgnoreTable : ITransactionDataTable
	{
		private bool is_data_ready_;
		private Dictionary<UInt64, SentenceIgnoredError> data_;// each sentence is mapped to a SentenceIgnoredError instance
		private int update_times_;
		private int unsaved_updates_;

		public ErrorIgnoreTable(bool is_data_ready = false)
		{
			is_data_ready_ = is_data_ready;
			data_ = new Dictionary<UInt64, SentenceIgnoredError>();
		}

		public bool IsDataReady()
		{
			var temp = false;
			lock ( this )
			{
				temp = is_data_ready_;
			}

			return temp;
		}

		public int UnsavedUpdates()
		{
			var ret = 0;
			lock ( this )
			{
				ret = unsaved_updates_;
			}
			return ret;
		}

		public void SetDataReady(bool is_data_ready)
		{
			lock ( this )
			{
				is_data_ready_ = is_data_ready;
			}
		}

		public int Size()
		{
			var ret = 0;
			lock ( this )
			{
				ret = data_.Count;
			}
			return ret;
		}

		public int UpdateTimes()
		{
			var ret = 0;
			lock ( this )
			{
				ret = update_times_;
			}
			return ret;
		}

		/// <summary>
		/// Since we don't expect too many entries, we simply scan all items.
		/// </summary>
		/// <returns>List of items whose text contains the query, or all items if the query is empty</returns>
		public List<SentenceIgnoredError> Search(string query)
		{
			var list = new List<SentenceIgnoredError>();
			lock ( this )
			{
				foreach ( var key in data_.Keys )
				{
					if ( data_.TryGetValue(key, out SentenceIgnoredError item) )
					{
						var found = true;
						if ( !string.IsNullOrEmpty(query) )
							found = item.str.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0;
						if ( found )
							list.Add(item);
					}
				}
			}
			
			return list;
		}
		
		public void Add(string text, ErrorIgnoreItem item)
		{
			// Before the data is ready, the ignore is silently dropped and nothing is counted.
			if ( !IsDataReady() ) return;
			lock ( this )
			{
				AddInner(text, item);
				// Counts one update even when the item was already present and the list did not
				// change.
				unsaved_updates_ += 1;
			}
		}

		public void Delete(List<UInt64> key_list)
		{
			lock ( this )
			{
				foreach ( var key in key_list )
					data_.Remove(key);
				// Counts every key in the list, including keys that were not in the table.
				unsaved_updates_ += key_list.Count;
			}
		}

		public bool Find(UInt64 text_key, ErrorIgnoreItem item)
		{
			var found = true;
			// Returns false before the data is ready, so no error is treated as ignored until
			// loading finishes.
			if ( !IsDataReady() ) return false;

			lock ( this )
			{
				found = FindInner(text_key, item);
			}

			return found;
		}
		
		//////////////////////////////////////////////////////////////////////////////////
		// file saving/loading
		//////////////////////////////////////////////////////////////////////////////////
		
		// dir would not be null here
		public bool Load(string dir, string file_name)
		{ 
			var block = new TransactionDataBlock();
			var ok = block.Init(dir, file_name);
			var file_path = block.GetFilePathForLoading();
			// When there is no file to load, the table is left unchanged and ok reflects only
			// whether Init succeeded.
			if ( ok && !string.IsNullOrEmpty(file_path) )
			{
				lock ( this )
				{
					// Entries are added on top of any already in data_; a key that is already
					// present makes Dictionary.Add throw, which LoadFromFile turns into false.
					ok = LoadFromFile(file_path);
					unsaved_updates_ = 0; // reset the counter no matter the operation result
				}
			}

			return ok;
		}
		
		// dir would not be null here
		public bool Save(string dir, string file_name)
		{
			var block = new TransactionDataBlock();
			var ok = block.Init(dir, file_name);
			if ( ok )
			{
				// call block.SaveText within Lock
				lock ( this )
				{
					ok = block.SaveText(this);
					if ( ok )
					{
						unsaved_updates_ = 0;
					}
				}
			}

			return ok;
		}

		//////////////////////////////////////////////////////////////////////////////////
		// data structure operations
		//////////////////////////////////////////////////////////////////////////////////

		private void AddInner(string text, ErrorIgnoreItem item)
		{
			var key = StringUtil.TextKey(text);
			SentenceIgnoredError sentence_ignore = null;            
			if ( data_.TryGetValue(key, out sentence_ignore) && sentence_ignore != null )
			{
				// The timestamp is refreshed on every add to an existing sentence, even a
				// duplicate one, which moves that sentence up in the newest-first order.
				sentence_ignore.time = DateTime.Now;
				if ( FindInList(sentence_ignore.error_list, item) == null )
				{
					sentence_ignore.error_list.Add(item); // WARNING: no sorting
				}
			}
			else
			{
				var new_record = new SentenceIgnoredError();
				new_record.str = text;
				new_record.error_list.Add(item);
				data_.Add(key, new_record);
			}
		}

		private bool FindInner(UInt64 text_key, ErrorIgnoreItem item)
		{
			SentenceIgnoredError sentence_ignore = null;
			if ( !data_.TryGetValue(text_key, out sentence_ignore) || sentence_ignore == null )
				return false;

			return FindInList(sentence_ignore.error_list, item) != null;
		}
		
		private ErrorIgnoreItem FindInList(List<ErrorIgnoreItem> list, ErrorIgnoreItem item)
		{
			ErrorIgnoreItem ret = null;
			foreach ( var x in list )
			{
				if ( item.Equals(x) )
				{
					ret = x;
					break;
				}
			}

			return ret;
		}

		//////////////////////////////////////////////////////////////////////////////////
		// data loading and saving functions
		// 
		// To speed up the loading time, we apply binary format (instead of text format previously).
		////////////////////////////////////////////////////////////////////////////////// 

		private bool LoadFromFile(string file_path)
		{
			var ok = true;
			if ( !File.Exists(file_path) )
				return false;

			try
			{
				using ( FileStream stream = File.Open(file_path, FileMode.Open) )
				{
					using ( BinaryReader reader = new BinaryReader(stream, Encoding.UTF8, false) )
					{
						// The header is read only to advance the stream; WriteText always writes 0
						// here.
						var ignore_char_size = reader.ReadUInt32(); 
						// read this out to skip it; we do not need to care about the values
						
						var dict_size = reader.ReadInt32();
						// The count is read as Int32, while WriteText writes it as a uint; both
						// occupy 4 bytes, so the two agree for any count up to Int32.MaxValue.
						for ( int index = 0; index < dict_size; index += 1 )
						{
							var key = reader.ReadUInt64();
							var value = new SentenceIgnoredError();
							ok = value.Read(reader);
							// On a failed record, the entries added before it stay in data_.
							if ( !ok ) return false;
							data_.Add(key, value);
						}
					}
				}
			}
			catch ( Exception )
			{
				ok = false;
			};

			return ok;
		}
		
		//
		// save current dictionary into file
		//
		public bool WriteText(string file_path)
		{
			var ok = true;
			try
			{
				using ( FileStream stream = File.Open(file_path, FileMode.OpenOrCreate, FileAccess.Write) )
				{
					using ( BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8, false) )
					{
						// we won't ignore any characters in the binary format
						var ignore_char_size = (uint)0;
						writer.Write(ignore_char_size);
						
						writer.Write((uint)data_.Count);
						SentenceIgnoredError sentence_err = null;
						// Keys come from data_ itself, so the TryGetValue below always finds the
						// value; each key is written right before its record.
						foreach ( var key in data_.Keys )
						{
							writer.Write(key);
							if ( data_.TryGetValue(key, out sentence_err) )
							{
								sentence_err.Write(writer);
							}
						}
					}
				}
			}
			catch ( Exception )
			{
				ok = false;
			};

			return ok;
		}
	};

}
