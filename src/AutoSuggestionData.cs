/*
 * Holds one pageable list of suggestion items and rebuilds it from a fresh response. SetItems
 * keeps only the items whose source text matches the text just before the caret. When IME
 * adjustment data knows the selected text, it also builds up to two adjusted candidates with
 * synthesized scores. A kept original that one of those candidates already covers is folded into
 * that candidate's score instead of being listed. The adjusted candidates are then inserted into
 * the kept list by score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Effidit
{
	public class AutoSuggestionData
	{
		public List<StdResponseItem> Items;
		public int page_idx;
		public int page_capacity = 9;
		public int font_size;
		public bool has_line_index = true; // if displayed as 1~9

		public bool IsEmpty()
		{
			return (Items == null || !(Items.Count > 0));
		}


		public int ItemCount()
		{
			return Items != null ? Items.Count : 0;
		}


		/// <summary>
		/// 保存当前建议项的数据用于下一次的隐式处理使用
		/// </summary>
		/// <param name="src_items"></param>
		/// <param name="text_piece"></param>
		/// <param name="ime_adjustment_data"></param>
		public void SetItems(List<StdResponseItem> src_items, TextPiece text_piece, ImeAdjustmentData ime_adjustment_data = null)
		{
			// The caret is taken as the selection end; the filter below compares the text ending
			// there with each item's source text.
			int caret_offset = text_piece.Selection.End;
			List<StdResponseItem> appended_items = new List<StdResponseItem>();
			ImeItem ime_item = null;
			// 客户端进行调字
			string item_str = null;
			if(ime_adjustment_data != null)
			{
				TextHit th = text_piece.Selection;
				item_str = text_piece.Str.Substring(th.Start, th.Length);
				ime_item = ime_adjustment_data.Find(item_str);
			}
			if(ime_item != null)
			{
				int count = src_items.Count;
				// Scores assume src_items is ordered highest first, so index 0 holds the top
				// score; max_weight is at least 1, even for an empty list.
				float max_weight = Math.Max(1.0f, count > 0 ? src_items[0].score : 0);
				/*
				 * 调字条目的分数：
				 * weight1 >= 3 时依次使用第一、第二档分数，否则依次使用第二、第三档分数。
				 */
				float item_threshold_score2 = count > 2 ? src_items[2].score : 0;
				float item_threshold_score4 = count > 4 ? src_items[4].score : 0;
				float[] score = new float[3];
				// Example: a top score of 4 with third and fifth scores of 1.5 and 0.5 gives score
				// = {6.1, 2, 1}.
				score[0] = max_weight * 1.5f + 0.1f;
				score[1] = Math.Max(max_weight / 2, item_threshold_score2);
				score[2] = Math.Max(max_weight / 4, item_threshold_score4);

				for(int idx = 0; idx < 2; idx += 1)
				{
					string inserted_str = (idx == 0) ? ime_item.str1 : ime_item.str2;
					if(string.IsNullOrEmpty(inserted_str))
					{
						break;
					}

					StdResponseItem new_item = new StdResponseItem();
					new_item.is_adjusted = true;
					appended_items.Add(new_item);

					int score_idx = idx;
					// weight1 >= 3 uses tiers 0 and 1, otherwise tiers 1 and 2; with the numbers
					// above, a strong entry's candidates get 6.1 and then 2.
					new_item.score = ime_item.weight1 >= 3 ? score[score_idx] : score[score_idx + 1];
					new_item.source_str = item_str;
					new_item.text = inserted_str;
					new_item.ext_str = inserted_str; // 调字
				}
			}

			Items = new List<StdResponseItem>();
			foreach(StdResponseItem item in src_items)
			{
				string item_text = item.source_str;
				// Items with no source text are kept without any caret check.
				if(string.IsNullOrEmpty(item_text))
				{
					this.Items.Add(item);
					continue;
				}

				int suggestion_length = item_text.Length;
				// 仅保留光标前文本与来源文本相同的条目
				if(caret_offset >= suggestion_length)
				{
					string behind_str = text_piece.Str.Substring(caret_offset - suggestion_length, suggestion_length);
					// The source text must match case-insensitively and end exactly at the caret.
					if(item_text.Equals(behind_str, StringComparison.OrdinalIgnoreCase))
					{
						bool is_appended = false;
						// 只增加到候选列表中已经包含的词条的分数
						if(appended_items.Count > 0 && string.IsNullOrEmpty(item.ImePinyinSuffix())) // 仅非highlight才处理这个
						{
							// An index within appended_items names the adjusted candidate at the
							// same position, whose score absorbs this item's score instead of
							// listing the item twice.
							int idx = ime_item.Find(item.ext_str);
							if(idx >= 0 && idx < appended_items.Count)
							{
								appended_items[idx].score += item.score;
								is_appended = true;
							}
						}

						if(!is_appended)
						{
							this.Items.Add(item);
						}
					}
				}
			}

			// 按分数插入需要增补的项
			for(int idx = 0; idx < appended_items.Count; idx += 1)
			{
				StdResponseItem appended_item = appended_items[idx];
				int insert_idx;
				for(insert_idx = 0; insert_idx < Items.Count; insert_idx += 1)
				{
					// The candidate goes before the first item with a score less than or equal to
					// its own, so it ranks ahead of equal originals; this keeps a descending list
					// descending.
					if(Items[insert_idx].score <= appended_item.score)
					{
						break;
					}
				}
				Items.Insert(insert_idx, appended_item);
			}
		}
	}
}
