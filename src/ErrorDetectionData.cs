/*
 * Groups the mutable state of one error-detection run into a single object. That state is per-line
 * hits, a refined error list, progress counters and flags, an error table and a map keyed by
 * 64-bit values. A static helper compares two refined error lists item by item.
 */
using System;
using System.Collections.Generic;

namespace Effidit
{
    // 将所有错误检测数据放在一个类中，方便操作
    public class ErrorDetectionData
    {
        public Dictionary<int, List<ErrorItemHit>> error_lines;
        public List<RefinedErrorItem> error_list;

        public int line_to_process;
        public int line_done;
        public int failure_count;
        public bool has_manually_started;
        public bool is_in_progress;

        public int counter_for_restart;

        public bool has_new_text_changes;

        public static bool BeSame(List<RefinedErrorItem> list1, List<RefinedErrorItem> list2)
        {
            int num1 = list1 == null ? 0 : list1.Count;
            int num2 = list2 == null ? 0 : list2.Count;
            // A null list and an empty one both count as 0, so they compare equal. Lists of
            // different length fail here before any item is compared.
            if (num1 != num2 || num1 == 0) {
                return num1 == num2;
            }

            // Items are matched pairwise by index, so the same items in a different order are not
            // the same.
            for (int i = 0; i < num1; i++) {
                if (!RefinedErrorItem.BeSame(list1[i], list2[i])) {
                    return false;
                }
            }

            return true;
        }

        public TextErrorTable error_table = new TextErrorTable();
        public Dictionary<UInt64, int> completed_sentence_map = new Dictionary<UInt64, int>();
    }
}
