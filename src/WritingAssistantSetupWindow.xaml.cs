/*
 * A WPF settings dialog that edits a shared ConfigData in place: each control change is written
 * straight into config_.ElsaRioConfig, with no apply or cancel step. The constructor wires the
 * handlers, then fills the combo boxes while handle_combo_event_ is false so that filling them
 * does not write back. It then loads the checkbox states and the localized text. SetInterfaceText
 * relabels the existing combo items in the interface language and re-selects them from config,
 * again with the flag off. A domain change also asks the main window to refresh its own text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Effidit {
public partial class WritingAssistantSetupWindow : System.Windows.Window {

    /// <summary>
    /// The caller's ConfigData is kept by reference, so every edit made here is seen by its other
    /// holders at once.
    /// </summary>
    public WritingAssistantSetupWindow (ConfigData cfg, MainWindow main_wnd) {
        config_ = cfg;
        main_wnd_ = main_wnd;

        InitializeComponent();

        // button
        buttonClose.Click += new RoutedEventHandler(ButtonClose_Click);

        // event behavior
        comboDomain.SelectionChanged += new SelectionChangedEventHandler(ComboDomain_SelectionChanged);
        comboErrorDetectionMode.SelectionChanged += new SelectionChangedEventHandler(ComboErrorDetectionMode_SelectionChanged);
        comboSuggestionDelay.SelectionChanged += new SelectionChangedEventHandler(ComboSuggestionDelay_SelectionChanged);

        // checkbox events
        checkBoxSymbolImeZh.Checked += SymbolIMECheckStatusChanged;
        checkBoxSymbolImeZh.Unchecked += SymbolIMECheckStatusChanged;
        checkBoxSymbolImeEn.Checked += SymbolIMECheckStatusChanged;
        checkBoxSymbolImeEn.Unchecked += SymbolIMECheckStatusChanged;

        LanguageId lang_id = config_.InterfaceLanguage;
        int lang_index = (int)config_.InterfaceLanguage;
        bool is_en = lang_id == LanguageId.En;

        DomainId domain_id = config_.ElsaRioConfig.domain;
        DomainMap domain_map = config_.GetDomainMap();

        // set combobox
        // combobox content
        handle_combo_event_ = false; // disable event handler when init reading from config
        // domain
        comboDomain.Items.Clear();
        comboDomain.Items.Add(domain_map.IdToName(DomainId.General, lang_id));
        comboDomain.Items.Add(domain_map.IdToName(DomainId.Academic, lang_id));
        // Any domain other than Academic is shown as General at index 0.
        comboDomain.SelectedIndex = (domain_id == DomainId.Academic) ? 1 : 0;
        // error detection
        comboErrorDetectionMode.Items.Clear();
        // No selection is made here; SetInterfaceText selects the error detection mode from
        // config, with events suppressed.
        comboErrorDetectionMode.Items.Add(InterfaceText.ErrorDetectionOption1[lang_index]);
        comboErrorDetectionMode.Items.Add(InterfaceText.ErrorDetectionOption2[lang_index]);
        // suggestion delay
        SetSuggestionDelayComboBox(is_en);
        handle_combo_event_ = true; // re-enable event handler

        // checkbox
        var ime_config = config_.ElsaRioConfig.ime;
        // Both values are read into locals before either checkbox is set. Setting one checkbox
        // fires SymbolIMECheckStatusChanged, which writes the states of both checkboxes into
        // config, so reading afterwards would pick up the other box's not-yet-loaded state.
        bool enable_symbol_ime_zh = ime_config.enable_symbol_ime_zh;
        bool enable_symbol_ime_en = ime_config.enable_symbol_ime_en;
        checkBoxSymbolImeZh.IsChecked = enable_symbol_ime_zh;
        checkBoxSymbolImeEn.IsChecked = enable_symbol_ime_en;

        // set all text
        SetInterfaceText();
    } // constructor

    /// <summary>
    /// Maps each suggestion-delay combo index to milliseconds. The combo items are added in the
    /// same order, which the delay handler relies on.
    /// </summary>
    List<int> en_ime_delay_list_ = new List<int>();
    /// <summary>
    /// Appends without clearing, so it must run only once; the constructor calls it through
    /// SetSuggestionDelayComboBox. It builds 20 steps of 10 ms, 6 of 50 ms, 5 of 100 ms and 11 from
    /// 1000 to 2000 ms, plus the sentinel, for 43 entries in all.
    /// </summary>
    private void InitEnImeDelayList () {
        int i = 0;
        for (i = 0; i < 200; i += 10) {
            en_ime_delay_list_.Add(i);
        }
        for (i = 200; i < 500; i += 50) {
            en_ime_delay_list_.Add(i);
        }
        for (i = 500; i < 1000; i += 100) {
            en_ime_delay_list_.Add(i);
        }
        for (i = 1000; i <= 2000; i += 100) {
            en_ime_delay_list_.Add(i);
        }
        // The int.MaxValue sentinel is shown as the option that turns the suggestion popup off.
        en_ime_delay_list_.Add(int.MaxValue);
    }

    private void SetSuggestionDelayComboBox (bool is_en) {
        InitEnImeDelayList();
        string msec_text = is_en ? " ms" : "毫秒";
        string sec_text = is_en ? " sec" : "秒";
        foreach (int ms in en_ime_delay_list_) {
            string item_text = null;
            if (ms == 0) {
                item_text = is_en ? "0 (No delay)" : "0 (无延迟)";
            } else if (ms == int.MaxValue) {
                item_text = is_en ? "No suggestion" : "不显示下拉提示";
            } else if (ms >= 1000) {
                // For example, 1500 becomes "1.5 sec" and 2000 becomes "2 sec".
                item_text = $"{ms / 1000.0}{sec_text}";
            } else {
                item_text = $"{ms}{msec_text}";
            }
            comboSuggestionDelay.Items.Add(item_text);
            // If the stored en_delay matches no entry, this loop selects nothing.
            if (config_.ElsaRioConfig.ime.en_delay == ms) {
                comboSuggestionDelay.SelectedIndex = comboSuggestionDelay.Items.Count - 1;
            }
        }
    }

    /// <summary>
    /// Both states are copied on every toggle of either box, whichever one raised the event.
    /// </summary>
    private void SymbolIMECheckStatusChanged (object sender, RoutedEventArgs ev) {
        var ime = config_.ElsaRioConfig.ime;
        ime.enable_symbol_ime_zh = checkBoxSymbolImeZh.IsChecked.Value;
        ime.enable_symbol_ime_en = checkBoxSymbolImeEn.IsChecked.Value;
    }

    bool handle_combo_event_ = true;
    // domain selector combox changed
    private void ComboDomain_SelectionChanged (object sender, SelectionChangedEventArgs ev) {
        if (!handle_combo_event_) {
            return;
        }
        // Index 0 maps to General; every other index, -1 included, maps to Academic.
        config_.ElsaRioConfig.domain = (comboDomain.SelectedIndex == 0) ? DomainId.General : DomainId.Academic;
        // SetInterfaceText runs inside this handler and replaces comboDomain's items, so its flag
        // guard is what stops it from re-entering here.
        SetInterfaceText();
        main_wnd_.SetInterfaceText();
    }

    private void ComboErrorDetectionMode_SelectionChanged (object sender, SelectionChangedEventArgs ev) {
        if (!handle_combo_event_) {
            return;
        }
        // Index 1 turns automatic detection on; index 0 or no selection turns it off.
        bool enabled = (comboErrorDetectionMode.SelectedIndex == 1);
        config_.ElsaRioConfig.enable_auto_error_detection = enabled;
    }

    private void ComboSuggestionDelay_SelectionChanged (object sender, SelectionChangedEventArgs ev) {
        if (!handle_combo_event_) {
            return;
        }
        int idx = comboSuggestionDelay.SelectedIndex;
        // Guards against -1 when nothing is selected, leaving the stored delay unchanged.
        if (idx >= 0 && idx < en_ime_delay_list_.Count) {
            config_.ElsaRioConfig.ime.en_delay = en_ime_delay_list_[idx];
        }
    }

    // set all interface text
    private void SetInterfaceText () {
        LanguageId lang_id = config_.InterfaceLanguage;
        int lang_index = (int)lang_id;
        bool is_en = lang_id == LanguageId.En;

        DomainId domain_id = config_.ElsaRioConfig.domain;
        DomainMap domain_map = config_.GetDomainMap();

        var elsario_config = config_.ElsaRioConfig;

        // window title
        Title = is_en ? "AI Writing Assistant Configuration" : "智能创作助手设置";
        // tab header
        tabGeneral.Header = is_en ? "General" : "通用";
        tabAutocomplete.Header = is_en ? "Autocomplete" : "文本补全";
        tabErrorCorrection.Header = is_en ? "Error Detection" : "检错纠错";
        tabCloudIME.Header = is_en ? "Cloud IME" : "云输入法";
        tabOthers.Header = is_en ? "Others" : "其它设置";
        // close button
        buttonClose.Content = (lang_index == 0) ? "关闭 (_C)" : "_Close";

        // textblock
        textBlockDomain.Text = (lang_index == 0) ? "领域：" : "Domain:";
        textBlockErrorDetectionMode.Text = InterfaceText.ErrorDetectionOptions[lang_index];

        // checkbox
        checkBoxSymbolImeZh.Content = InterfaceText.SymbolImeZh[lang_index];
        checkBoxSymbolImeEn.Content = InterfaceText.SymbolImeEn[lang_index];
        textBlockSuggestionDelay.Text = is_en ? "Suggestion delay for English IME:" : "英文输入法下拉提示延时：";

        // combobox
        // domain
        if (comboDomain.Items.Count == 2) {
            // Replacing items can raise SelectionChanged. Without the flag, that transient
            // selection would be written back to config and, for the domain combo, would recurse
            // into this method.
            handle_combo_event_ = false;
            comboDomain.Items[0] = domain_map.IdToName(DomainId.General, lang_id);
            comboDomain.Items[1] = domain_map.IdToName(DomainId.Academic, lang_id);
            comboDomain.SelectedIndex = (domain_id == DomainId.Academic) ? 1 : 0;
            handle_combo_event_ = true;
        }
        // error detection
        if (comboErrorDetectionMode.Items.Count == 2) {
            handle_combo_event_ = false;
            comboErrorDetectionMode.Items[0] = InterfaceText.ErrorDetectionOption1[lang_index];
            comboErrorDetectionMode.Items[1] = InterfaceText.ErrorDetectionOption2[lang_index];
            comboErrorDetectionMode.SelectedIndex = elsario_config.enable_auto_error_detection ? 1 : 0;
            handle_combo_event_ = true;
        }
        // do NOT set combobox content again, we did once in the constructor
    } // SetInterfaceText

    // can execute any command
    private void CommandBinding_CanExecute_Always (object sender, CanExecuteRoutedEventArgs ev) {
        // Every command bound to this handler is always enabled.
        ev.CanExecute = true;
    }

    // close window event
    private void CommandBinding_CloseWindow_Executed (object sender, ExecutedRoutedEventArgs ev) {
        this.Close();
    }

    //////////////////////////////////////////////////////////////////////

    private void ButtonClose_Click (object sender, RoutedEventArgs ev) {
        this.Close();
    }

    //////////////////////////////////////////////////////////////////////

    private ConfigData config_;
    /// <summary>
    /// Used only to refresh the main window's text after a domain change.
    /// </summary>
    private MainWindow main_wnd_;
} // class WritingAssistantSetupWindow
} // namespace Effidit
