using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Effidit
{
    ///<summary>
    ///The class for holding options in replacing texts
    ///查找
    ///</summary>
    public class FindOptions
    {
        private bool is_case_sensitive_ = false;
        private bool is_whole_word_only_ = false;
        public bool IsCaseSensitive { get { return is_case_sensitive_; } set { is_case_sensitive_ = value; } }
        public bool IsWholeWordOnly { get { return is_whole_word_only_; } set { is_whole_word_only_ = value; } }

        public FindOptions() { }
    }
}
