/*
 * Hosts two sortable lists, a history list (control1) and a skip list (control2), and keeps their
 * layout in step with the package's config object. The constructor pulls the lists and columns out
 * of control templates, restores saved column widths, column order, splitter ratio and visible
 * columns, and then hooks change events so that later edits are written back to config and saved
 * through package.saveStepFilterState(false, true). Saves tied to the settings, layout and tab
 * events wait until the first Loaded event sets initialization_finished, so restoring state does
 * not save it again. Loaded then calls package.initStepFilterControl and raises
 * ShowDefaultSkipsClick. Private on* handlers re-raise public events for the package to act on,
 * and keyboard handlers turn Delete, Space, G and A on the selected rows into those events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Diagnostics = global::System.Diagnostics;
using Windows = global::System.Windows;

namespace DradaVia.VaDebuggerTools {
    internal partial class VaStepFilterControl: global::System.Windows.Controls.UserControl, global::System.Windows.Markup.IComponentConnector,global::System.Windows.Markup.IStyleConnector {
        /// <summary>
        /// Set once, by the first Loaded event. Until then, several handlers skip saving so that
        /// restoring state does not save it again, and later Loaded events return early.
        /// </summary>
        private volatile bool initialization_finished;
        /// <summary>
        /// Set the first time both split-layout placeholders have a positive height, so the saved
        /// splitter ratio is applied only once.
        /// </summary>
        private bool placeholder_control_layout2_splited;

        /// <summary>
        /// Layout currently shown, compared with config.split_layout by OnChangeSplitLayoutClick.
        /// </summary>
        private bool split_layout_current;
        /// <summary>
        /// Forces the first OnChangeSplitLayoutClick call past its early return, so button and
        /// label visibility are set even when the config matches the starting layout.
        /// </summary>
        private bool split_layout_first = true;

        private bool showall_column_present = true;
        private int showall_column_index = -1;

        /// <summary>
        /// Starts true, so the first set_solution_loaded(true) does nothing and
        /// set_solution_loaded(false) disables the history list.
        /// </summary>
        private bool solution_loaded = true;

        // ListView
        public readonly SortableListView history_list;
        public readonly SortableListView skip_list;


        // GridView Column
        public readonly GridViewColumn last_action_column;
        public readonly GridViewColumn last_time_column;
        public readonly GridViewColumn module_column;

        public readonly GridViewColumn filename_column;
        public readonly GridViewColumn filename_column2;

        private readonly VaDebuggerToolsPackage package;
        private readonly VaStepFilterToolWindow toolwindow;

        /// <summary>
        /// Order matters here. The internal handlers are attached before InitializeComponent, saved
        /// widths and order are applied before the change handlers that save them are attached, and
        /// Loaded ends setup.
        /// </summary>
        public VaStepFilterControl(VaDebuggerToolsPackage package, VaStepFilterToolWindow toolwindow) {
            this.package = package;
            this.toolwindow = toolwindow;
            this.config = package.config;

            // Subscribing to its own event lets the control save the new state whenever the owner
            // or markup raises it, but only after initialization.
            AutoClearClick += (object s, RoutedEventArgs e) => {
                if (initialization_finished) {
                    package.saveStepFilterState(false, true);
                }
            };
            ShowAllClick += (object s, RoutedEventArgs e) => {
                if (initialization_finished) {
                    package.saveStepFilterState(false, true);
                }
                // Runs whether or not initialization has finished, unlike the save above it.
                this.ApplyChangeShowAll();
            };
            ChangeLayoutClick += (object s, RoutedEventArgs e) => {
                if (initialization_finished) {
                    this.OnChangeSplitLayoutClick();
                }
            };
            SelectionChanged_tab += (object s, RoutedEventArgs e) => {
                if (initialization_finished) {
                    package.saveStepFilterState(false, true);
                }
            };
            // ApplyTemplate must run before Template.FindName, or the template's named parts do
            // not exist yet and FindName returns null.
            this.InitializeComponent();
            this.control1.ApplyTemplate();
            this.history_list = (SortableListView)(this.control1.Template.FindName("history_list", this.control1));
            // handlers on a local type inside a template get no connection from the markup compiler
            this.history_list.PreviewKeyDown += onPreviewKeyDown_DebugEvents;
            // ClickToEditTextboxControl.TextChangedEvent is handled at the list level, so edits in
            // any row's description box reach one handler.
            this.history_list.AddHandler(ClickToEditTextboxControl.TextChangedEvent, new ClickToEditTextboxControl.TextChangedEventHandler(onDescriptionTextChanged_history));
            this.last_action_column = (GridViewColumn)(this.control1.Template.FindName("last_action_column", this.control1));
            this.last_time_column = (GridViewColumn)(this.control1.Template.FindName("last_time_column", this.control1));
            this.module_column = (GridViewColumn)(this.control1.Template.FindName("module_column", this.control1));
            this.filename_column = (GridViewColumn)(this.control1.Template.FindName("filename_column", this.control1));

            this.control2.ApplyTemplate();
            this.skip_list = (SortableListView)(this.control2.Template.FindName("skip_list", this.control2));
            // Only the skip list gets this call. The history list's sort is restored through
            // ApplySort and tracked by SortChanged.
            this.skip_list.AllowUserDefinedSort();
            this.skip_list.SelectionChanged += onSelectionChanged_skips;
            this.skip_list.KeyDown += onKeyDown_skips;
            this.skip_list.PreviewKeyDown += onPreviewKeyDown_skips;
            this.skip_list.AddHandler(ClickToEditTextboxControl.TextChangedEvent, new ClickToEditTextboxControl.TextChangedEventHandler(onDescriptionTextChanged_skips));
            this.filename_column2 = (GridViewColumn)(this.control2.Template.FindName("filename_column2", this.control2));

            // catch column width/indices change too
            foreach (var l in new[] {
                new { view = this.history_list.View as GridView, col = config.history_column_widths, indices = config.history_column_indices },
                new { view = this.skip_list.View as GridView, col = config.skips_column_widths, indices = config.skips_column_indices },
            }) {
                // With no saved order, the current template order is recorded as the starting
                // indices instead of reordering the columns.
                bool indices_reset = l.indices.Count == 0;
                int ii = 0;
                foreach (GridViewColumn c in l.view.Columns) {
                    ((INotifyPropertyChanged)c).PropertyChanged += (object s, PropertyChangedEventArgs e) => {
                        // Only width changes are persisted here. Column order is tracked by the
                        // CollectionChanged handler below.
                        if (e.PropertyName == "Width") {
                            try {
                                // Skips saving when the stored width already matches. This happens
                                // right after the restore below sets c.Width, so restoring does
                                // not trigger a save. If the lookup throws, for example because
                                // the header has no entry yet, the new width is stored.
                                if (l.col[c.Header.ToString()] == c.Width) {
                                    return;
                                }
                            } catch (Exception) { }
                            l.col[c.Header.ToString()] = c.Width;
                            package.saveStepFilterState(false, true);
                        }
                    };
                    // apply saved column width when restoring config
                    double? width = null;
                    // A lookup that throws leaves width null, so the column keeps its template
                    // width.
                    try { width = l.col[c.Header.ToString()]; } catch (Exception) { }
                    if (width != null && width != c.Width) {
                        c.Width = (double)width;
                    }
                    // Columns are keyed by header text, so two columns with the same header would
                    // share one width entry and one index entry.
                    if (indices_reset) {
                        l.indices[c.Header.ToString()] = ii;
                    }
                    ii++;
                }
                if (!indices_reset) {
                    int position = 0;
                    // Columns with no saved index sort last with key 100. Example: saved {A:1,
                    // B:0} and columns [A, B, C] order as B, A, C, and the moves give positions 0,
                    // 1, 2. The list copy is needed because Move changes the collection being
                    // iterated.
                    foreach (var c in new List<GridViewColumn>(l.view.Columns.OrderBy(c => (l.indices.ContainsKey(c.Header.ToString()) != false ? l.indices[c.Header.ToString()] : 100)))) {
                        // These moves happen before the CollectionChanged handler is attached, so
                        // restoring the order does not rewrite or save the indices.
                        l.view.Columns.Move(l.view.Columns.IndexOf(c), position++);
                    }
                }
                // Any add, remove or drag of a column rebuilds the whole index map from the
                // current order and saves it. This includes the Show*Column handlers removing a
                // column.
                l.view.Columns.CollectionChanged += delegate (object s, NotifyCollectionChangedEventArgs e) {
                    l.indices.Clear();
                    int i = 0;
                    foreach (var c in l.view.Columns) {
                        if (l.view == history_list.View && !showall_column_present && showall_column_index == i) {
                            l.indices[last_action_column.Header.ToString()] = i++;
                        }
                        l.indices[c.Header.ToString()] = i++;
                    }
                    package.saveStepFilterState(false, true);
                };
            }

            // catch splitter resize
            this.splitter.DragCompleted += delegate (object s, DragCompletedEventArgs e) {
                try {
                    // try/catch guards the whole check. Saving needs both a changed pixel height
                    // and a changed ratio.
                    if (config.splitter_p1 != control1_row.ActualHeight || config.splitter_p2 != control2_row.ActualHeight) {
                        // Comparing ratios ignores plain resizes. Example: saved 300 and 100
                        // (ratio 3), and after the window grows the rows are 600 and 200, so the
                        // heights differ but the ratio is still 3 and nothing is saved. A zero
                        // height gives a NaN or infinite ratio, which is always unequal to NaN and
                        // may differ from a finite ratio, so that case saves.
                        if (config.splitter_p1 / config.splitter_p2 != control1_row.ActualHeight / control2_row.ActualHeight) {
                            config.splitter_p1 = control1_row.ActualHeight;
                            config.splitter_p2 = control2_row.ActualHeight;
                            package.saveStepFilterState(false, true);
                        }
                    }
                } catch (Exception) { }
            };

            // LayoutUpdated fires often. The flag and the positive-height checks make the saved
            // ratio apply once, after the split layout has real sizes.
            this.placeholder_control1_layout2.LayoutUpdated += delegate (object s, EventArgs e) {
                // when restoring config for the first time, use saved ratio
                if (!placeholder_control_layout2_splited && placeholder_control1_layout2.ActualHeight > 0 && placeholder_control2_layout2.ActualHeight > 0) {
                    placeholder_control_layout2_splited = true;
                    try {
                        // Zero or NaN parts are skipped, since they would give a meaningless or
                        // NaN height.
                        if (config.splitter_p1 != 0 && !double.IsNaN(config.splitter_p1)
                                && config.splitter_p2 != 0 && !double.IsNaN(config.splitter_p2)) {
                            // Splits the current total by the saved ratio. Example: rows of 300
                            // and 100 (total 400) with saved parts 200 and 200 give control1_row a
                            // height of 400*200/400 = 200 pixels.
                            control1_row.Height = new GridLength((control1_row.ActualHeight + control2_row.ActualHeight) * config.splitter_p1 / (config.splitter_p1 + config.splitter_p2));
                        }
                    } catch (Exception) { }
                }
            };

            // Each Show*Column handler makes the column's presence match its config flag. Add
            // appends at the end, so a re-shown column lands last until the user moves it, and the
            // resulting CollectionChanged saves the new order.
            this.ShowModuleColumnClick += (object sender, RoutedEventArgs e) => {
                var gv = (GridView)this.history_list.View;
                if (config.show_module_column) {
                    var ii = gv.Columns.IndexOf(this.module_column);
                    if (ii == -1) {
                        gv.Columns.Add(this.module_column);
                    }
                } else {
                    var ii = gv.Columns.IndexOf(this.module_column);
                    if (ii != -1) {
                        gv.Columns.Remove(this.module_column);
                    }
                }
            };
            this.ShowFilenameColumnClick += (object sender, RoutedEventArgs e) => {
                var gv = (GridView)this.history_list.View;
                if (config.show_filename_column) {
                    var ii = gv.Columns.IndexOf(this.filename_column);
                    if (ii == -1) {
                        gv.Columns.Add(this.filename_column);
                    }
                } else {
                    var ii = gv.Columns.IndexOf(this.filename_column);
                    if (ii != -1) {
                        gv.Columns.Remove(this.filename_column);
                    }
                }
                // The filename flag controls a column in both lists, filename_column in history
                // and filename_column2 in skips.
                gv = (GridView)this.skip_list.View;
                if (config.show_filename_column) {
                    var ii = gv.Columns.IndexOf(this.filename_column2);
                    if (ii == -1) {
                        gv.Columns.Add(this.filename_column2);
                    }
                } else {
                    var ii = gv.Columns.IndexOf(this.filename_column2);
                    if (ii != -1) {
                        gv.Columns.Remove(this.filename_column2);
                    }
                }
            };
            this.ShowEventColumnClick += (object sender, RoutedEventArgs e) => {
                var gv = (GridView)this.history_list.View;
                if (config.show_event_column) {
                    var ii = gv.Columns.IndexOf(this.last_action_column);
                    if (ii == -1) {
                        gv.Columns.Add(this.last_action_column);
                    }
                } else {
                    var ii = gv.Columns.IndexOf(this.last_action_column);
                    if (ii != -1) {
                        gv.Columns.Remove(this.last_action_column);
                    }
                }
            };
            this.ShowTimeColumnClick += (object sender, RoutedEventArgs e) => {
                var gv = (GridView)this.history_list.View;
                if (config.show_time_column) {
                    var ii = gv.Columns.IndexOf(this.last_time_column);
                    if (ii == -1) {
                        gv.Columns.Add(this.last_time_column);
                    }
                } else {
                    var ii = gv.Columns.IndexOf(this.last_time_column);
                    if (ii != -1) {
                        gv.Columns.Remove(this.last_time_column);
                    }
                }
            };

            // Applied directly with null arguments, so handlers on these events must accept a null
            // sender and args.
            this.ShowModuleColumnClick(null, null);
            this.ShowFilenameColumnClick(null, null);
            this.ShowEventColumnClick(null, null);
            this.ShowTimeColumnClick(null, null);

            this.history_list.SortChanged += delegate (SortableListView sender, GridViewColumn column, System.ComponentModel.ListSortDirection direction) {
                // The header is read as a string, so a non-string header stores null as the sort
                // column.
                var name = column.Header as string;
                bool ascending = direction == System.ComponentModel.ListSortDirection.Ascending;
                // Saves only when the column or the direction really changed.
                if (name != config.history_sort_column || ascending != config.history_sort_ascending) {
                    config.history_sort_column = name;
                    config.history_sort_ascending = ascending;
                    package.saveStepFilterState(false, true);
                }
            };
            this.skip_list.SortChanged += delegate (SortableListView sender, GridViewColumn column, System.ComponentModel.ListSortDirection direction) {
                var name = column.Header as string;
                bool ascending = direction == System.ComponentModel.ListSortDirection.Ascending;
                if (name != config.skips_sort_column || ascending != config.skips_sort_ascending) {
                    config.skips_sort_column = name;
                    config.skips_sort_ascending = ascending;
                    package.saveStepFilterState(false, true);
                }
            };

            // Sets the initial enabled state of delete_skips. With nothing selected, that button
            // is disabled.
            onSelectionChanged_skips(null, null);

            // Loaded can fire again later, for example after the control is re-parented. The flag
            // makes the init call and the default-skips event run once.
            this.Loaded += delegate (object s, RoutedEventArgs e) {
                if (initialization_finished) {
                    return; // do not send initialization message again
                }
                initialization_finished = true;
                package.initStepFilterControl();
                // Raised after initStepFilterControl, with null sender and args.
                onShowDefaultSkipsClick(null, null);
            };
        }

        /// <summary>
        /// The local named changed is true when config.split_layout equals the layout now shown. A
        /// true value returns early, except on the first call. The group moves, refresh and save
        /// run only when it is false.
        /// </summary>
        internal void OnChangeSplitLayoutClick() {
            bool split_layout_new = config.split_layout;
            // Example: on the first call with config false, changed is true, so nothing moves, but
            // settings_button2 and the separator become visible and the labels are collapsed. On
            // the first call with config true, the groups move into the split layout.
            bool changed = split_layout_current == split_layout_new;
            if (changed && !split_layout_first) {
                return;
            }
            split_layout_current = split_layout_new;
            split_layout_first = false;
            if (split_layout_current) {
                if (!changed) {
                    // Each group must be detached from its old parent before it is added to the
                    // new one, because a WPF element can have only one logical parent. For that
                    // reason, Content is cleared before Children.Add.
                    root_layout1.Visibility = Visibility.Collapsed;
                    placeholder_control1_layout1.Content = null;
                    placeholder_control1_layout2.Children.Add(control1_group);
                    placeholder_control2_layout1.Content = null;
                    placeholder_control2_layout2.Children.Add(control2_group);
                    root_layout2.Visibility = Visibility.Visible;
                }
                settings_button2.Visibility = Visibility.Collapsed;
                split_layout_separator2.Visibility = Visibility.Collapsed;
                control1_label.Visibility = Visibility.Visible;
                control2_label.Visibility = Visibility.Visible;
            } else {
                if (!changed) {
                    root_layout2.Visibility = Visibility.Collapsed;
                    placeholder_control1_layout2.Children.Remove(control1_group);
                    placeholder_control1_layout1.Content = control1_group;
                    placeholder_control2_layout2.Children.Remove(control2_group);
                    placeholder_control2_layout1.Content = control2_group;
                    root_layout1.Visibility = Visibility.Visible;
                }
                settings_button2.Visibility = Visibility.Visible;
                split_layout_separator2.Visibility = Visibility.Visible;
                control1_label.Visibility = Visibility.Collapsed;
                control2_label.Visibility = Visibility.Collapsed;
            }
            if (!changed) {
                // Refreshes through the static VaDebuggerToolsPackage.me rather than the package
                // field, then saves only if initialization has finished.
                VaDebuggerToolsPackage.me.refreshStepFilterControl();
                if (initialization_finished) {
                    package.saveStepFilterState(false, true);
                }
            }
        }

        internal void ApplyChangeShowAll() {
        }

        public bool is_solution_loaded() {
            return solution_loaded;
        }

        /// <summary>
        /// Toggles only on a real change. Going from loaded to unloaded disables the history list,
        /// and any other change enables it.
        /// </summary>
        public void set_solution_loaded(bool solution_loaded) {
            if (this.solution_loaded == solution_loaded) { return; }
            if (this.solution_loaded) {
                this.history_list.IsEnabled = false;
            } else {
                this.history_list.IsEnabled = true;
            }
            this.solution_loaded = solution_loaded;
        }

        /// <summary>
        /// Brings the menus' check marks in line with the config.
        /// </summary>
        internal void update_lazily_loaded_checkboxes() {
            // OfType skips separators and other non-MenuItem entries. Items without an IsChecked
            // binding are left as they are. UpdateTarget re-reads the bound config value into the
            // check mark.
            foreach (var button in new[] { settings_button, settings_button2 }) {
                foreach (var item in button.ContextMenu.Items.OfType<MenuItem>()) {
                    var binding = System.Windows.Data.BindingOperations.GetBindingExpression(item, MenuItem.IsCheckedProperty);
                    if (binding != null) {
                        binding.UpdateTarget();
                    }
                }
            }
        }

        /// <summary>
        /// Applies the config's layout and column choices.
        /// </summary>
        internal void update_lazily_loaded_rows_and_columns() {
            // Runs the same paths the settings events use, so reloaded config takes effect without
            // saving first.
            OnChangeSplitLayoutClick();
            this.ShowModuleColumnClick(null, null);
            this.ShowFilenameColumnClick(null, null);
            this.ShowEventColumnClick(null, null);
            this.ShowTimeColumnClick(null, null);
        }

        public void ApplySort() {
            // Both lists are sorted from the saved column name and direction. What
            // SortableListView.Sort does with a null or unknown column name depends on that class.
            this.history_list.Sort(config.history_sort_column, config.history_sort_ascending ? System.ComponentModel.ListSortDirection.Ascending : System.ComponentModel.ListSortDirection.Descending);
            this.skip_list.Sort(config.skips_sort_column, config.skips_sort_ascending ? System.ComponentModel.ListSortDirection.Ascending : System.ComponentModel.ListSortDirection.Descending);
        }


        public event RoutedEventHandler IsGlobal_history;
        /// <summary>
        /// Like the other private on* methods below, this re-raises the matching public event with
        /// the same sender and args, and does nothing when there are no subscribers.
        /// </summary>
        private void onIsGlobal_history(object sender, RoutedEventArgs args) {
            if (IsGlobal_history != null) {
                IsGlobal_history(sender, args);
            }
        }

        public event RoutedEventHandler IsGlobal_skips;
        private void onIsGlobal_skips(object sender, RoutedEventArgs args) {
            if (IsGlobal_skips != null) {
                IsGlobal_skips(sender, args);
            }
        }

        public event RoutedEventHandler SkipEnabledChanged_history;
        private void onSkipEnabledChanged_history(object sender, RoutedEventArgs args) {
            if (SkipEnabledChanged_history != null) {
                SkipEnabledChanged_history(sender, args);
            }
        }

        public event RoutedEventHandler SkipEnabledChanged_skips;
        private void onSkipEnabledChanged_skips(object sender, RoutedEventArgs args) {
            if (SkipEnabledChanged_skips != null) {
                SkipEnabledChanged_skips(sender, args);
            }
        }

        public event RoutedEventHandler AllTemplatesChanged_history;
        private void onAllTemplatesChanged_history(object sender, RoutedEventArgs args) {
            if (AllTemplatesChanged_history != null) {
                AllTemplatesChanged_history(sender, args);
            }
        }

        public event RoutedEventHandler AllTemplatesChanged_skips;
        private void onAllTemplatesChanged_skips(object sender, RoutedEventArgs args) {
            if (AllTemplatesChanged_skips != null) {
                AllTemplatesChanged_skips(sender, args);
            }
        }

        public event RoutedEventHandler DescriptionTextChanged_history;
        /// <summary>
        /// The args are TextChangedRoutedEventArgs, but subscribers receive them typed as
        /// RoutedEventArgs.
        /// </summary>
        private void onDescriptionTextChanged_history(object sender, TextChangedRoutedEventArgs args) {
            if (DescriptionTextChanged_history != null) {
                DescriptionTextChanged_history(sender, args);
            }
        }

        public event RoutedEventHandler DescriptionTextChanged_skips;
        private void onDescriptionTextChanged_skips(object sender, TextChangedRoutedEventArgs args) {
            if (DescriptionTextChanged_skips != null) {
                DescriptionTextChanged_skips(sender, args);
            }
        }


        public event RoutedEventHandler ShowDefaultSkipsClick;
        /// <summary>
        /// Also raised from the first Loaded event, with null sender and args.
        /// </summary>
        private void onShowDefaultSkipsClick(object sender, RoutedEventArgs args) {
            if (ShowDefaultSkipsClick != null) {
                ShowDefaultSkipsClick(sender, args);
            }
        }

        public event RoutedEventHandler DeleteSkipClick;
        private void onDeleteSkipClick(object sender, RoutedEventArgs args) {
            if (DeleteSkipClick != null) {
                DeleteSkipClick(sender, args);
            }
        }

        public event RoutedEventHandler DeleteSkipsClick;
        private void onDeleteSkipsClick(object sender, RoutedEventArgs args) {
            if (DeleteSkipsClick != null) {
                DeleteSkipsClick(sender, args);
            }
        }

        public event RoutedEventHandler ListViewItemDoubleClick;
        private void onListViewItemDoubleClick(object sender, RoutedEventArgs args) {
            if (ListViewItemDoubleClick != null) {
                ListViewItemDoubleClick(sender, args);
            }
        }

        public event RoutedEventHandler ListViewItemToggleEnable;
        private void onListViewItemToggleEnable(object sender, RoutedEventArgs args) {
            if (ListViewItemToggleEnable != null) {
                ListViewItemToggleEnable(sender, args);
            }
        }


        public event RoutedEventHandler OnlineHelpClick;
        private void onOnlineHelpClick(object sender, RoutedEventArgs args) {
            if (OnlineHelpClick != null) {
                OnlineHelpClick(sender, args);
            }
        }

        private void onSelectionChanged_skips(object sender, System.Windows.Controls.SelectionChangedEventArgs args) {
            // Deleting is allowed only when at least one row is selected and none is a default
            // skip. Rows are read through dynamic, so every selected item must have an is_default
            // member or a runtime binder exception is thrown.
            var can_delete = skip_list.SelectedItems.Count > 0;
            if (can_delete) {
                foreach (dynamic item in skip_list.SelectedItems) {
                    if (item.is_default) {
                        can_delete = false;
                        break;
                    }
                }
            }
            // Assigns only on a real change, which avoids needless property-change work.
            if (delete_skips.IsEnabled != can_delete) {
                delete_skips.IsEnabled = can_delete;
            }
        }


        private void onKeyDown_skips(object sender, KeyEventArgs e) {
            // IsRepeat stops a held Delete key from raising the delete event more than once.
            if (e.Key == Key.Delete && !e.IsRepeat && skip_list.SelectedItems.Count > 0) {
                // Sender and args are null here, so DeleteSkipsClick handlers must work from the
                // current selection.
                onDeleteSkipsClick(null, null);
            }
        }

        private void onPreviewKeyDown_skips(object sender, KeyEventArgs e) {
            // Keys typed into a description text box are left to the box, so Space, G and A still
            // reach the text.
            if (e.OriginalSource is TextBox) { return; } // typing in a description
            if (e.Key == Key.Space && !e.IsRepeat && skip_list.SelectedItems.Count > 0) {
                onListViewItemToggleEnable(sender, null);
                // Marking Space handled in the preview stage stops the ListView from also using
                // it, for example to change the selection.
                e.Handled = true;
            }
            // Runs even after Space was handled. It only acts on G or A, so the two checks do not
            // overlap.
            onSkipFlagsKey(sender, e, skip_list);
        }

        private void onPreviewKeyDown_DebugEvents(object sender, KeyEventArgs e) {
            if (e.OriginalSource is TextBox) { return; } // typing in a description
            if (e.Key == Key.Space && !e.IsRepeat && history_list.SelectedItems.Count > 0) {
                onListViewItemToggleEnable(sender, null);
                e.Handled = true;
            }
            // The history list shares the toggle event with the skip list. Subscribers tell the
            // lists apart by sender.
            onSkipFlagsKey(sender, e, history_list);
        }

        /// <summary>
        /// G flips Global and A flips All Templates on the selected rows.
        /// </summary>
        public event RoutedEventHandler SkipFlagsToggled;
        private void onSkipFlagsKey(object sender, KeyEventArgs e, ListView list) {
            // Requiring no modifiers keeps Ctrl+A and Shift+G free for other uses. A held key does
            // not repeat the toggle.
            if ((e.Key == Key.G || e.Key == Key.A) && Keyboard.Modifiers == ModifierKeys.None && !e.IsRepeat && list.SelectedItems.Count > 0) {
                if (SkipFlagsToggled != null) {
                    SkipFlagsToggled(sender, new SkipToggleEventArgs(e.Key == Key.G ? SkipToggleEventArgs.Toggle.skip_global : SkipToggleEventArgs.Toggle.all_templates));
                }
                // The key is marked handled even when no one subscribes, so the ListView never
                // uses G or A for its own type-ahead search.
                e.Handled = true;
            }
        }

        public event RoutedEventHandler AutoClearClick;
        private void onAutoClearClick(object sender, RoutedEventArgs args) {
            if (AutoClearClick != null) {
                AutoClearClick(sender, args);
            }
        }

        public event RoutedEventHandler ClearHistoryClick;
        private void onClearHistoryClick(object sender, RoutedEventArgs args) {
            if (ClearHistoryClick != null) {
                ClearHistoryClick(sender, args);
            }
        }

        public event RoutedEventHandler ShowAllClick;
        private void onShowAllClick(object sender, RoutedEventArgs args) {
            if (ShowAllClick != null) {
                ShowAllClick(sender, args);
            }
        }


        public event RoutedEventHandler ChangeLayoutClick;
        private void onChangeSplitLayoutClick(object sender, RoutedEventArgs args) {
            if (ChangeLayoutClick != null) {
                ChangeLayoutClick(sender, args);
            }
        }

        public event RoutedEventHandler SelectionChanged_tab;
        private void onSelectionChanged_tab(object sender, RoutedEventArgs args) {
            if (SelectionChanged_tab != null) {
                SelectionChanged_tab(sender, args);
            }
        }

        public event RoutedEventHandler SettingsPopupClick;
        private void onSettingsPopup(object sender, RoutedEventArgs args) {
            if (SettingsPopupClick != null) {
                SettingsPopupClick(sender, args);
            }
        }

        public event RoutedEventHandler ShowModuleColumnClick;
        private void onShowModuleColumnClick(object sender, RoutedEventArgs args) {
            if (ShowModuleColumnClick != null) {
                ShowModuleColumnClick(sender, args);
            }
        }

        public event RoutedEventHandler ShowFilenameColumnClick;
        private void onShowFilenameColumnClick(object sender, RoutedEventArgs args) {
            if (ShowFilenameColumnClick != null) {
                ShowFilenameColumnClick(sender, args);
            }
        }

        public event RoutedEventHandler ShowEventColumnClick;
        private void onShowEventColumnClick(object sender, RoutedEventArgs args) {
            if (ShowEventColumnClick != null) {
                ShowEventColumnClick(sender, args);
            }
        }

        public event RoutedEventHandler ShowTimeColumnClick;
        private void onShowTimeColumnClick(object sender, RoutedEventArgs args) {
            if (ShowTimeColumnClick != null) {
                ShowTimeColumnClick(sender, args);
            }
        }

        /// <summary>
        /// Set once in the constructor from package.config. It is the shared object that all the
        /// handlers above read and write before saving.
        /// </summary>
        public VaDebuggerToolsPackage.configdata config { get; private set; }
    }

    /// <summary>
    /// Which flag of the selected rows to flip.
    /// </summary>
    internal class SkipToggleEventArgs : RoutedEventArgs {
        /// <summary>
        /// skip_global maps from the G key and all_templates from the A key in onSkipFlagsKey.
        /// </summary>
        public enum Toggle { skip_global, all_templates }

        public readonly Toggle toggle;

        public SkipToggleEventArgs(Toggle toggle) {
            this.toggle = toggle;
        }
    }
}
