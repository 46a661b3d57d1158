/*
 * Holds the per-tab state of an open document in the editor: its file data, editing and preview
 * flags, the controls that show it, and tab display values such as header, tooltip, icon and
 * colours. Setting any of those display properties raises PropertyChanged, so a bound view can
 * refresh. HasPreview decides from the file type whether a preview applies. The static helpers map
 * sentence-result kinds and polishing modes to EffiditResId values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;

using ICSharpCode.AvalonEdit;

namespace Effidit
{
    public class MainTabItem : INotifyPropertyChanged
    {
        public FileData file_data;

        public TabStatus status;
        public bool has_new_changes = false;
        public bool has_new_for_preview = true;

        public bool is_readonly = false;
        public bool is_binary = false;
        public bool is_large_file = false;
        public bool has_multiple_pages = false;

        public bool handle_text_change = true;
        public NewDeletionInfo new_deletion = new NewDeletionInfo();
        public ImeSession ime_session = new ImeSession();
        public ErrorDetectionData error_detection_data = new ErrorDetectionData();

        public TextPolishResponse polishing_results;

        public TextEditor text_editor;
        public RichTextBox rtb;
        public WebBrowser preview_page;
        public DataGrid preview_grid;
        public ScrollViewer GridScrollViewer;

        public List<FilePageSpec> page_list;
        public bool IsFileLoadingDone = false;

        private string header_;
        private string tool_tip_;
        private string image_source_;
        private Brush background_;
        private Brush foreground_;
        /// <summary>
        /// Each display setter stores the value and raises PropertyChanged with the property's
        /// name, even when the new value equals the old one.
        /// </summary>
        public String Header
        {
            get { return header_; }
            set { header_ = value; OnPropertyChanged("Header"); }
        }
        public String ToolTip
        {
            get { return tool_tip_; }
            set { tool_tip_ = value; OnPropertyChanged("ToolTip"); }
        }
        public String ImageSource
        {
            get { return image_source_; }
            set { image_source_ = value; OnPropertyChanged("ImageSource"); }
        }
        public Brush Background
        {
            get { return background_; }
            set { background_ = value; OnPropertyChanged("Background"); }
        }
        public Brush Foreground
        {
            get { return foreground_; }
            set { foreground_ = value; OnPropertyChanged("Foreground"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// file_data must be set before this is called, or reading its type throws a
        /// NullReferenceException.
        /// </summary>
        public bool HasPreview()
        {
            switch (file_data.type)
            {
                case FileType.Markdown:
                case FileType.Xml:
                case FileType.Json:
                    return true;
                default:
                    return false;
            }
        }

        public void OnPropertyChanged(string field_name)
        {
            // The event is null when nothing has subscribed, so raising it is skipped in that
            // case.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(field_name));
            }
        }

        public static EffiditResId ResultId(SentenceResultType res_type, bool is_prefix)
        {
            // Every switch branch overwrites this initial value.
            var result_id = EffiditResId.K2S_Gen;

            // For example, IR with is_prefix false gives IR_Suffix. MyText gives MyText whatever
            // is_prefix is. Any other kind falls to K2S_Gen, or K2S_Gen_Suffix when is_prefix is
            // false.
            switch (res_type)
            {
                case SentenceResultType.IR:
                    result_id = is_prefix ? EffiditResId.IR : EffiditResId.IR_Suffix;
                    break;

                case SentenceResultType.MyText:
                    result_id = EffiditResId.MyText;
                    break;

                default:
                    result_id = is_prefix ? EffiditResId.K2S_Gen : EffiditResId.K2S_Gen_Suffix;
                    break;
            }

            return result_id;
        }

        public static EffiditResId PolishingResultId(bool is_rewriting)
        {
            // true selects Sentence_Rewriting and false selects Sentence_Expansion.
            return is_rewriting ? EffiditResId.Sentence_Rewriting : EffiditResId.Sentence_Expansion;
        }

        public static bool IsIR(EffiditResId result_id)
        {
            // Both IR and K2S_IR count, but IR_Suffix does not, so a suffix IR result from
            // ResultId returns false here.
            return result_id == EffiditResId.IR || result_id == EffiditResId.K2S_IR;
        }
    }
}
