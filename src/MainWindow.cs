namespace Effidit {
    using System;
    using System.Windows;
    using System.Threading;

    using Effidit.Util;
    using Effidit.Controls;
    using Effidit.Impl;

    /// <summary>
    /// The main window's state; its parts are in the other MainWindow.*.cs files
    /// </summary>
    public partial class MainWindow : Window {

        // full screen
        private bool is_full_screen_mode_;

        // ElsaRio showing state
        ElsaRioShowingState elsario_showing_state_;

        // anti-looping
        private bool has_new_text_changing_key_down_ = false;

        // flag for warning of errors
        private int error_progress_ = 0;

        // network latency
        private int latest_network_latency_ = 0;


        // Menu
        private MenuItemGroup menu_item_group_left_;
        /// <summary>
        /// Each menu group is a separate field, so every context menu keeps its own item set; the
        /// ctx2 long, mid and short groups are parallel variants.
        /// </summary>
        private MenuItemGroup menu_item_group_top_;
        private MenuItemGroup menu_item_group_tab_;
        private MenuItemGroup menu_item_group_ctx1_;
        private MenuItemGroup menu_item_group_ctx2_long_;
        private MenuItemGroup menu_item_group_ctx2_mid_;
        private MenuItemGroup menu_item_group_ctx2_short_;
        private MenuItemGroup menu_item_group_ctx3_;
        /// <summary>
        /// The _ext_ groups sit beside ctx1, ctx2 and ctx3 as separate fields, so extended items
        /// never share one group with the base menus.
        /// </summary>
        private MenuItemGroup menu_item_group_ctx1_ext_;
        private MenuItemGroup menu_item_group_ctx2_ext_;
        private MenuItemGroup menu_item_group_ctx3_ext_;
        private MenuItemGroup menu_item_group_rewriting_prompts_;

        // Page Navigation Controls for Instant Data
        private PageNavigationControls page_navigation_controls_;

        // Current ElsaRio Tab Index
        private ElsaRioTabIndex elsario_tab_index_;

        // word count
        private WordCountStat word_count_stat_;

        // streaming
        private int streaming_result_page_id_;

        // for polishing
        private int rewriting_text_length_type_;
        /// <summary>
        /// Polishing state is held on the window, so the length type, result count and
        /// prompt-showing flag persist between rewriting requests.
        /// </summary>
        private int rewriting_result_count_;
        private bool is_showing_rewriting_prompt_;

        // for Find-Window
        private FindWindow find_wnd_;

        // for Exit
        private bool is_closing_ = false;


        // for tools tips on status bar
        private bool has_tips_on_status_bar_ = false;

        // for pinyin caching check
        int pinyin_for_caching_idx_ = 0;

        /////////////////////////////////////////////////////////////////////////
        // Thread for updating assistant data
        private Thread assistant_data_update_thread_;
        // Thread for RichText MS-IME
        private Thread ime_thread_;
        // Thread for async loading files
        private Thread file_loading_thread_;
        // Thread for async text IR
        private Thread text_ir_thread_;
        // Thread for instant generation
        private Thread text_generation_thread_;
        // Thread for instant generation with streaming
        private Thread streaming_text_gen_thread_;
        /// <summary>
        /// A second streaming thread field lets two streaming generation threads be referenced at
        /// the same time.
        /// </summary>
        private Thread streaming_text_gen_thread2_;
        // Thread for underline wrong sentences
        private Thread error_detection_thread_;
        // Thread for elsario iteration
        private Thread elsario_tasks_thread_;
        
        //////////////////////////////////////////////////////////////////////////
        // for tips counter
        int tips_counter_ = 0;

        /// <summary>
        /// The tutor counter is a ulong while tips_counter_ is an int, so the tutor count has far
        /// more headroom before it can overflow.
        /// </summary>
        ulong balloon_tutor_counter_ = 0;

    }
}
