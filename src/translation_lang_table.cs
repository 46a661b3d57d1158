/*
 * Builds an in-memory list of ten translation languages in a fixed order. Each entry pairs a short
 * code with an English name and a Chinese name.
 */
using System.Collections.Generic;

namespace Effidit
{
    public class TranslationLang
    {
        public string id;
        public string en_name;
        public string zh_name;
    }

    public class TranslationLangTable
    {
        /// <summary>
        /// Each call appends all ten entries again, because AddLanguage does not check for existing
        /// codes.
        /// </summary>
        public void Init()
        {
            AddLanguage("zh", "Chinese", "中文");
            AddLanguage("en", "English", "英语");
            AddLanguage("fr", "French", "法语");
            AddLanguage("de", "German", "德语");
            AddLanguage("it", "Italian", "意大利语");
            AddLanguage("ja", "Japanese", "日语");
            AddLanguage("ko", "Korean", "韩语");
            AddLanguage("pt", "Portuguese", "葡萄牙语");
            AddLanguage("ru", "Russian", "俄语");
            AddLanguage("es", "Spanish", "西班牙语");
        }

        /// <summary>
        /// Returns the table's own list, which stays empty until Init runs, and changes made by a
        /// caller alter the table.
        /// </summary>
        public List<TranslationLang> LanguageList()
        {
            return language_list_;
        }

        // private

        private void AddLanguage(string id, string en_name, string zh_name)
        {
            TranslationLang lang = new TranslationLang();
            lang.id = id;
            lang.en_name = en_name;
            lang.zh_name = zh_name;
            language_list_.Add(lang);
        }

        private List<TranslationLang> language_list_ = new List<TranslationLang>();
    }
}
