using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;

namespace Effidit
{
	public class ImeItem
	{
		public string str1;
		public string str2;
		public int weight1;
		public int weight2;

		/// <summary>
		/// Returns 0 for str1, 1 for str2 and -1 when neither matches.
		/// </summary>
		public int Find(string str)
		{
			if ( str1 != null && str1.Length == str.Length && str1.Equals(str) ) return 0;
			if ( str2 != null && str2.Length == str.Length && str2.Equals(str) ) return 1;
			return -1;
		}
	};

	public class ImeItemEx : ImeItem
	{
		public string pinyin;
	};
	
	public class ImeAdjustmentData : ITransactionDataTable
	{
		private bool is_data_ready_ = false;
		private int update_times_ = 0;
		/// <summary>
		/// dict_ and delta_dict_ each have their own lock, so Add never holds both at once.
		/// </summary>
		private Dictionary<string, ImeItem> dict_ = new Dictionary<string, ImeItem>(); // store ordered phrases and corresponding data
		private Dictionary<string, ImeItem> delta_dict_ = new Dictionary<string, ImeItem>(); // this dictionary will save new phrases that are not in dict_

		public ImeAdjustmentData(bool is_data_ready = false)
		{
			is_data_ready_ = is_data_ready;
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
		
		public void SetDataReady(bool is_data_ready)
		{
			lock ( this )
			{
				is_data_ready_ = is_data_ready;
			}
		}

		public int Size(bool is_delta)
		{
			var ret = 0;
			if ( !IsDataReady() ) return 0;

			if ( is_delta )
			{
				lock ( delta_dict_ )
				{
					ret = delta_dict_.Count;
				}
			}
			else
			{
				lock ( dict_ )
				{
					ret = dict_.Count;
				}
			}

			return ret;
		}
		
		public int UpdateTimes()
		{
			var ret = 0;
			lock ( dict_ )
			{
				ret = update_times_;
			}

			return ret;
		}

		public ImeItem Find(string pinyin)
		{
			if ( !IsDataReady() ) return null;

			ImeItem item = null;
			lock ( dict_ )
			{
				if ( !dict_.TryGetValue(pinyin, out item) )
				{
					item = null;
				}
			}
			return item;
		}

		public bool Add(string pinyin, string phrase_str, bool is_natural_first)
		{
			var inc_weight = 1;
			var modified = true;
			if ( !IsDataReady() ) return false;

			lock ( dict_ ) 
			{
				// dict_ changes only for a pinyin it already has, because AddInner skips new keys
				// when is_natural_first is true.
				modified = AddInner(dict_, pinyin, phrase_str, inc_weight, is_natural_first); // dict_ is only changed when existing
				if ( modified ) update_times_ += 1;
			}
			lock ( delta_dict_ )
			{
				// The delta also records new keys unless the choice was natural-first and dict_
				// did not take it.
				AddInner(delta_dict_, pinyin, phrase_str, inc_weight, is_natural_first && !modified);
			}
			return modified;
		}

		private void AddItemWithoutLock(string pinyin, ImeItem item)
		{
			// str2 is added before str1, so after both promotions str1 ends up first again with
			// its own weight.
			if ( item.str2 != null )
			{
				AddInner(dict_, pinyin, item.str2, item.weight2, false);
			}
			if ( item.str1 != null )
			{
				AddInner(dict_, pinyin, item.str1, item.weight1, false);
			}
		}

		/// <summary>
		/// Fetch all delta data out, and clear the delta phrases buffer dict
		/// </summary>
		/// <returns></returns>
		public List<ImeItemEx> FetchDelta()
		{
			// Returns null rather than an empty list when the data is not ready.
			if ( !IsDataReady() ) return null;

			var ret = new List<ImeItemEx>();
			lock ( delta_dict_ )
			{
				var pair_list = delta_dict_.ToList();
				for ( int index = 0; index < pair_list.Count; index += 1 )
				{
					var pair = pair_list[index];
					var item = new ImeItemEx();
					item.pinyin = pair.Key;
					item.str1 = pair.Value.str1;
					item.str2 = pair.Value.str2;
					item.weight1 = pair.Value.weight1;
					item.weight2 = pair.Value.weight2;
					ret.Add(item);
				}
				delta_dict_.Clear();
			}
			return ret;
		}

		//
		// WARNING: this function will clear all values in current Dictionary
		//
		public bool Load(string file_path)
		{
			var ok = true;

			// dict_ is changed here without a lock; callers use this only on a private instance.
			dict_.Clear();

			try
			{
				// read the file as a stream and do not read all lines at once
				foreach ( var line in File.ReadLines(file_path) )
				{
					var split_strs = line.Split('\t');
					if ( split_strs.Length >= 3 )
					{
						ImeItem item = new ImeItem();
						item.str1 = split_strs[1];
						item.weight1 = Convert.ToInt32(split_strs[2]);
						if ( split_strs.Length >= 5 )
						{
							item.str2 = split_strs[3];
							item.weight2 = Convert.ToInt32(split_strs[4]);
						}
						// A repeated pinyin key throws, and the catch then reports failure with a
						// partly filled table.
						dict_.Add(split_strs[0], item);
					}
				}
			}
			catch ( Exception )
			{
				ok = false;
			}
			return ok;

		}

		public bool AppendFromFile(string file_path)
		{
			var ok = true;
			try
			{
				// read the file as a stream and do not read all lines at once
				foreach ( var line in File.ReadLines(file_path) )
				{
					var split_strs = line.Split('\t');
					if ( split_strs.Length >= 3 )
					{
						ImeItem item = new ImeItem();
						item.str1 = split_strs[1];
						item.weight1 = Convert.ToInt32(split_strs[2]);
						if ( split_strs.Length >= 5 )
						{
							item.str2 = split_strs[3];
							item.weight2 = Convert.ToInt32(split_strs[4]);
						}
						AddItemWithoutLock(split_strs[0], item);
					}
				}
			}
			catch ( Exception )
			{
				ok = false;
			}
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
				using ( var os = new StreamWriter(file_path, false, Encoding.UTF8) )
				{
					var pair_list = dict_.ToList();
					for ( int index = 0; index < pair_list.Count; index += 1 )
					{
						var pair = pair_list[index];
						var key = pair.Key;
						var item = pair.Value;
						
						string str = null;
						// Entries whose str1 and str2 are both empty are dropped from the file.
						if ( !string.IsNullOrEmpty(item.str2) )
							str = $"{key}\t{item.str1}\t{item.weight1}\t{item.str2}\t{item.weight2}";
						else if (! string.IsNullOrEmpty(item.str1) )
							str = $"{key}\t{item.str1}\t{item.weight1}";

						if ( str != null )
							os.WriteLine(str);
					}
				}
			}
			catch ( Exception )
			{
				ok = false;
			}

			return ok;
		}
		
		//
		// append a piece of list data to the file
		//
		public static bool AppendItemsToFile(string file_path, List<ImeItemEx> item_list)
		{
			var ok = true;
			try
			{
				var is_append = true;
				using ( var os = new StreamWriter(file_path, is_append, Encoding.UTF8) )
				{
					foreach ( var item in item_list )
					{
						string str = null;
						if ( !string.IsNullOrEmpty(item.str2) )
							str = $"{item.pinyin}\t{item.str1}\t{item.weight1}\t{item.str2}\t{item.weight2}";
						else if (! string.IsNullOrEmpty(item.str1) )
							str = $"{item.pinyin}\t{item.str1}\t{item.weight1}";

						if ( str != null )
							os.WriteLine(str);
					}
				}
			}
			catch ( Exception )
			{
				ok = false;
			}
			return ok;
		}

		//
		// Return true if current value is updated, and the return data is useful.
		//
		protected static bool AddInner(Dictionary<string, ImeItem> dict, string pinyin, string phrase_str, int w, bool is_natural_first)
		{
			// record the phrase_str as the most frequent choice the user made for the pinyin key
			// each key keeps at most two phrases with their weights
			// WARNING: new item will not be inserted if is_natural_first

			var is_data_updated = false;

			ImeItem dict_val = null;
			if ( dict.TryGetValue(pinyin, out dict_val) )
			{
				// Keeps at most two phrases per pinyin. A repeated choice raises weight1, capped
				// at 9999; any other choice becomes str1.
				if ( phrase_str.Equals((dict_val.str1)) )
				{
					// already the first phrase, limit the maximum weight value
					const int max_weight = 9999;
					if ( dict_val.weight1 <= max_weight ) // if not, do not process; just keep old data
						dict_val.weight1 = Math.Min(max_weight, dict_val.weight1 + w);
				}
				else
				{
					// promote the phrase to the first place; the old first phrase becomes the second
					var weight = phrase_str.Equals(dict_val.str2) ? Math.Min(9999, dict_val.weight2 + w) : w;
					dict_val.str2 = dict_val.str1;
					dict_val.weight2 = dict_val.weight1;
					dict_val.str1 = phrase_str;
					dict_val.weight1 = weight;
				}

				is_data_updated = true;
			}
			else if ( !is_natural_first ) 
			{
				// push totally new ones
				dict_val = new ImeItem();
				dict_val.str1 = phrase_str;
				dict_val.weight1 = w;
				dict_val.str2 = null;
				dict_val.weight2 = 0;

				dict.Add(pinyin, dict_val);
				is_data_updated = true;
			}

			return is_data_updated;
		}
	};
}
