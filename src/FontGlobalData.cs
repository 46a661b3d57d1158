/*
 * Holds the default font family, chosen by interface language in Init, and a table from two font
 * family names to their Chinese display names.
 */
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Editing;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Net.Http;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using Effidit.Properties;
using ICSharpCode.AvalonEdit.Document;
using System.Windows.Media.Animation;
using ICSharpCode.AvalonEdit.Rendering;

namespace Effidit
{
    // ----------------------------------------------------------------------------------------------------
    // global
    // ----------------------------------------------------------------------------------------------------
    public class FontGlobalData
    {
        /// <summary>
        /// Uses Add, so a second call throws on the duplicate keys. Any language other than En
        /// keeps the Chinese default family.
        /// </summary>
        public void Init(LanguageId interface_lang)
        {
            bool is_en = interface_lang == LanguageId.En;

            DefaultFontFamily = is_en ? "Arial" : "Microsoft YaHei";

            FamilyNameMap.Add("Microsoft YaHei", "微软雅黑");
            FamilyNameMap.Add("SimSun", "宋体");
        }

        public string DefaultFontFamily = "Microsoft YaHei";

        public Dictionary<string, string> FamilyNameMap = new Dictionary<string, string>();

    }

}
