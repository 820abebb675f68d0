/*
 * Code-behind for a WPF panel with a history list and a skips list, shown either as two tabs or as
 * two panes split by a draggable bar. Most handlers named in the markup only re-raise a matching
 * public event, so the package that subscribes decides what a click does; the constructor adds its
 * own handlers for settings that only save config or change columns and layout. The constructor
 * finds the lists and columns inside their control templates, restores column widths, column order
 * and the splitter ratio from the shared package config, and subscribes so later changes are
 * written back through SaveConfig. Saves from the settings menu wait until the first Loaded event
 * sets bool_enabled, so toggles raised while the control is being built are not written back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;

namespace DradaVia.VaDebuggerTools.Controls {
   // Interaction logic for VaStepFilterControl.xaml
   internal partial class VaStepFilterControl : UserControl, IDisposable {
      private readonly VaDebuggerToolsPackage package;
      private readonly StepFilterTarget target;
      /// <summary>
      /// Theme context obtained in the constructor; Dispose releases it and sets the field to null,
      /// so a second Dispose does nothing.
      /// </summary>
      private VaWPFTheming.ThemeContext.ThemeContextData theme;

      /// <summary>
      /// Set once by the first Loaded event and never cleared; the settings lambdas check it before
      /// saving, and it also keeps the Loaded work from running again when WPF raises Loaded a
      /// second time.
      /// </summary>
      private volatile bool bool_enabled;
      /// <summary>
      /// Guards the splitter restore so it runs on the first layout pass where both panes have
      /// height, and never again.
      /// </summary>
      private bool bool_splitterrestored;
      private bool bool_splitlayout;
      /// <summary>
      /// Starts true so the first UpdateSplitLayout call always applies toolbar visibility, even
      /// when the saved layout matches bool_splitlayout's default of false.
      /// </summary>
      private bool bool_splitnotshown = true;
      /// <summary>
      /// Starts true; SetDefaultSkipsSelected returns early when the new value matches.
      /// </summary>
      private bool bool_selecteddefaultskips = true;

      /// <summary>
      /// Taken from inside the control templates in the constructor, because elements in a
      /// ControlTemplate sit in the template's namescope and are not generated fields.
      /// </summary>
      public readonly SortableListView history_list;
      public readonly SortableListView skip_list;
      /// <summary>
      /// Kept as fields so the Show*Column handlers can take these columns out of and put them back
      /// into their GridView.
      /// </summary>
      public readonly GridViewColumn last_action_column;
      public readonly GridViewColumn last_time_column;
      public readonly GridViewColumn module_column;
      public readonly GridViewColumn filename_column;
      public readonly GridViewColumn filename_column2;

      /// <summary>
      /// Raised by the private on* handlers with the original sender and args; the package
      /// subscribes to decide what each row or button does.
      /// </summary>
      public event RoutedEventHandler IsGlobalHistoryChanged;
      public event RoutedEventHandler IsGlobalSkipsChanged;
      public event RoutedEventHandler SkipEnabledHistoryChanged;
      public event RoutedEventHandler SkipEnabledSkipsChanged;
      public event RoutedEventHandler AllTemplatesHistoryChanged;
      public event RoutedEventHandler AllTemplatesSkipsChanged;
      public event RoutedEventHandler DescriptionHistoryChanged;
      public event RoutedEventHandler DescriptionSkipsChanged;
      public event RoutedEventHandler ShowDefaultSkipsClick;
      public event RoutedEventHandler DeleteSkipClick;
      public event RoutedEventHandler DeleteSkipsClick;
      public event RoutedEventHandler ListViewItemDoubleClick;
      public event RoutedEventHandler ListViewItemToggleEnable;
      public event RoutedEventHandler OnlineHelpClick;
      public event RoutedEventHandler ListViewItemToggle;
      public event RoutedEventHandler AutoClearClick;
      public event RoutedEventHandler ClearHistoryClick;
      public event RoutedEventHandler ShowAllClick;
      public event RoutedEventHandler ChangeSplitLayoutClick;
      public event RoutedEventHandler TabSelectionChanged;
      public event RoutedEventHandler SettingsPopup;
      public event RoutedEventHandler ShowModuleColumnClick;
      public event RoutedEventHandler ShowFilenameColumnClick;
      public event RoutedEventHandler ShowEventColumnClick;
      public event RoutedEventHandler ShowTimeColumnClick;
      public event RoutedEventHandler AllTemplatesClick;

      /// <summary>
      /// The package's shared config object, also the DataContext the markup binds to, so menu
      /// check marks and saved values read the same fields.
      /// </summary>
      public VaDebuggerToolsPackage.configdata config { get; private set; }

      public VaStepFilterControl(VaDebuggerToolsPackage package, StepFilterTarget target) {
         this.package = package;
         this.target = target;

         config = package.config;

         // These settings only need saving; the bool_enabled check keeps Checked and Unchecked
         // events raised before the first Loaded from saving.
         AutoClearClick += (s, e) => { if(bool_enabled) package.SaveConfig(false, true); };
         ShowAllClick += (s, e) => { if(bool_enabled) package.SaveConfig(false, true); UpdateShowAll(); };
         ChangeSplitLayoutClick += (s, e) => { if(bool_enabled) UpdateSplitLayout(); };
         TabSelectionChanged += (s, e) => { if(bool_enabled) package.SaveConfig(false, true); };
         AllTemplatesClick += (s, e) => { if(bool_enabled) package.SaveConfig(false, true); };

         theme = VaWPFTheming.ThemeContext.EnsureContextInitialized();

         // Must run before the template lookups below, since history_control and skips_control are
         // created here.
         InitializeComponent();

         // ApplyTemplate builds the template's visual tree now, so FindName can return the list
         // and columns.
         history_control.ApplyTemplate();
         history_list = (SortableListView) history_control.Template.FindName("history_list", history_control);
         last_action_column = (GridViewColumn) history_control.Template.FindName("last_action_column", history_control);
         last_time_column = (GridViewColumn) history_control.Template.FindName("last_time_column", history_control);
         module_column = (GridViewColumn) history_control.Template.FindName("module_column", history_control);
         filename_column = (GridViewColumn) history_control.Template.FindName("filename_column", history_control);
         skips_control.ApplyTemplate();
         skip_list = (SortableListView) skips_control.Template.FindName("skip_list", skips_control);
         skip_list.Initialize();
         filename_column2 = (GridViewColumn) skips_control.Template.FindName("filename_column2", skips_control);

         // Loaded can fire again after the panel is moved or re-docked; the flag limits this block
         // to the first time.
         this.Loaded += (o, e) => {
            if(bool_enabled) {
               return;
            }
            bool_enabled = true;
            package.StepFilterLoaded();
            // Passing nulls raises ShowDefaultSkipsClick once, so subscribers fill the skips list
            // for the starting checkbox state.
            onShowDefaultSkipsClick(null, null);

            /// force software rendering
            HwndTarget hwnd_target = PresentationSource.FromVisual(this).CompositionTarget as HwndTarget;
            // CompositionTarget is an HwndTarget only when the panel is hosted in a Win32 window,
            // so the cast may give null and then nothing changes.
            if(hwnd_target != null) {
               hwnd_target.RenderMode = RenderMode.SoftwareOnly;
            }
         };

         // Each Show*Column handler adds or removes one column to match its config flag; the
         // IndexOf checks make repeated calls with the same flag do nothing. A column added back
         // goes to the end of the grid.
         ShowModuleColumnClick += (s, e) => {
            GridView gv = (GridView) history_list.View;
            if(config.show_module_column) {
               if(gv.Columns.IndexOf(module_column) == -1) {
                  gv.Columns.Add(module_column);
               }
            }
            else {
               if(gv.Columns.IndexOf(module_column) != -1) {
                  gv.Columns.Remove(module_column);
               }
            }
         };
         // The filename column appears in both lists, so one flag controls filename_column in
         // history and filename_column2 in skips.
         ShowFilenameColumnClick += (s, e) => {
            GridView gv = (GridView) history_list.View;
            if(config.show_filename_column) {
               if(gv.Columns.IndexOf(filename_column) == -1) {
                  gv.Columns.Add(filename_column);
               }
            }
            else {
               if(gv.Columns.IndexOf(filename_column) != -1) {
                  gv.Columns.Remove(filename_column);
               }
            }
            gv = (GridView) skip_list.View;
            if(config.show_filename_column) {
               if(gv.Columns.IndexOf(filename_column2) == -1) {
                  gv.Columns.Add(filename_column2);
               }
            }
            else {
               if(gv.Columns.IndexOf(filename_column2) != -1) {
                  gv.Columns.Remove(filename_column2);
               }
            }
         };
         ShowEventColumnClick += (s, e) => {
            GridView gv = (GridView) history_list.View;
            if(config.show_event_column) {
               if(gv.Columns.IndexOf(last_action_column) == -1) {
                  gv.Columns.Add(last_action_column);
               }
            }
            else {
               if(gv.Columns.IndexOf(last_action_column) != -1) {
                  gv.Columns.Remove(last_action_column);
               }
            }
         };
         ShowTimeColumnClick += (s, e) => {
            GridView gv = (GridView) history_list.View;
            if(config.show_time_column) {
               if(gv.Columns.IndexOf(last_time_column) == -1) {
                  gv.Columns.Add(last_time_column);
               }
            }
            else {
               if(gv.Columns.IndexOf(last_time_column) != -1) {
                  gv.Columns.Remove(last_time_column);
               }
            }
         };

         // The header text is stored as the column key; config is saved only when the column or
         // direction differs, so re-applying the saved sort does not save again.
         history_list.SortChanged += (s, column, direction) => { string name = column.Header as string; bool ascending = direction == ListSortDirection.Ascending; if(name != config.history_sort_column || ascending != config.history_sort_ascending) { config.history_sort_column = name; config.history_sort_ascending = ascending; package.SaveConfig(false, true); } };
         skip_list.SortChanged += (s, column, direction) => { string name = column.Header as string; bool ascending = direction == ListSortDirection.Ascending; if(name != config.skips_sort_column || ascending != config.skips_sort_ascending) { config.skips_sort_column = name; config.skips_sort_ascending = ascending; package.SaveConfig(false, true); } };

         // With nothing selected yet, this disables the Delete button for the start.
         onSelectionChanged_skips(null, null);

         /// restore column widths and order, and keep track of changes to them
         Tuple<GridView, Dictionary<string, double>, Dictionary<string, int>>[] lists = new Tuple<GridView, Dictionary<string, double>, Dictionary<string, int>>[]
         {
            Tuple.Create(history_list.View as GridView, config.history_column_widths, config.history_column_indices),
            Tuple.Create(skip_list.View as GridView, config.skips_column_widths, config.skips_column_indices),
         };
         // Item1 is the grid, Item2 maps header to width, Item3 maps header to column position;
         // the same steps run for history and skips.
         for(int i = 0; i < lists.Length; i++) {
            Tuple<GridView, Dictionary<string, double>, Dictionary<string, int>> list = lists[i];
            // A stored position map whose size differs from the current column count, including an
            // empty map on first run, is rebuilt from markup order rather than used.
            bool reset_indices = list.Item3.Count != list.Item1.Columns.Count;
            if(reset_indices) {
               list.Item3.Clear();
            }

            int index = 0;
            foreach(GridViewColumn col in list.Item1.Columns) {
               ((System.ComponentModel.INotifyPropertyChanged) col).PropertyChanged += (se, ch) => {
                  if(ch.PropertyName != "Width") {
                     return;
                  }

                  try {
                     if(list.Item2[col.Header.ToString()] == col.Width) {
                        return;
                     }
                  }
                  catch(Exception) {
                  }

                  list.Item2[col.Header.ToString()] = col.Width;
                  package.SaveConfig(false, true);
               };

               {
                  // Subscribed before restoring, so setting col.Width below raises the handler,
                  // which finds the stored value equal and does not save.
                  double? width = null;
                  try {
                     width = list.Item2[col.Header.ToString()];
                  }
                  catch(Exception) {
                  }
                  if(width.HasValue && width.Value != col.Width) {
                     col.Width = width.Value;
                  }
               }

               // On reset, each column's header gets its position in markup order, for example
               // Skip 0, All Templates 1, Global 2.
               if(reset_indices) {
                  list.Item3[col.Header.ToString()] = index;
               }

               index++;

            }

            // Columns are sorted by stored position, with 100 for headers absent from the map so
            // they go last; each is then moved to slot j. Example: stored Function 0, Skip 1 puts
            // Function first and Skip second.
            if(!reset_indices) {
               int j = 0;
               foreach(GridViewColumn col in list.Item1.Columns.OrderBy(c => list.Item3.ContainsKey(c.Header.ToString()) ? list.Item3[c.Header.ToString()] : 100).ToList<GridViewColumn>()) {
                  list.Item1.Columns.Move(list.Item1.Columns.IndexOf(col), j++);
               }
            }

            // Any add, remove or move rewrites the whole map from the current order and saves, so
            // a hidden column drops out of the map.
            list.Item1.Columns.CollectionChanged += (s, c) => {
               list.Item3.Clear();
               int new_index = 0;
               foreach(GridViewColumn col in list.Item1.Columns) {
                  list.Item3[col.Header.ToString()] = (new_index++);
               }
               package.SaveConfig(false, true);
            };
         }

         /// Save the splitter position
         splitter.DragCompleted += (s, e) => { try { if(config.splitter_p1 != history_row.ActualHeight || config.splitter_p2 != skips_row.ActualHeight) { if(config.splitter_p1 / config.splitter_p2 != history_row.ActualHeight / skips_row.ActualHeight) { config.splitter_p1 = history_row.ActualHeight; config.splitter_p2 = skips_row.ActualHeight; package.SaveConfig(false, true); } } } catch(Exception) { } };

         /// Restore the splitter position
         hbbp.LayoutUpdated += (s, e) => {
            // LayoutUpdated fires on every layout pass; both panes have height only once the split
            // layout is shown.
            if(false == bool_splitterrestored && hbbp.ActualHeight > 0 && sbbp.ActualHeight > 0) {
               bool_splitterrestored = true; /// only do this once

               try {
                  if(config.splitter_p1 != 0 && false == double.IsNaN(config.splitter_p1) && config.splitter_p2 != 0 && false == double.IsNaN(config.splitter_p2)) {
                     // Only the history row is sized; the skips row keeps its star height and
                     // takes the rest. Example: panes 300 and 300, stored 200 and 100, gives
                     // history 600 * 200 / 300 = 400.
                     history_row.Height = new GridLength((history_row.ActualHeight + skips_row.ActualHeight) * config.splitter_p1 / (config.splitter_p1 + config.splitter_p2));
                  }
               }
               catch(Exception) {
               }
            }
         };

         // Applies each saved column-visibility flag now that the handlers above are subscribed.
         onShowModuleColumnClick(null, null);
         onShowFilenameColumnClick(null, null);
         onShowEventColumnClick(null, null);
         onShowTimeColumnClick(null, null);
      }

      /// <summary>
      /// Compares config.split_layout with the layout last applied; it returns early only when they
      /// match and a layout has already been applied.
      /// </summary>
      internal void UpdateSplitLayout() {
         bool split_layout = config.split_layout;
         bool same_layout = bool_splitlayout == split_layout;
         if(same_layout && !bool_splitnotshown) {
            return;
         }
         bool_splitlayout = split_layout;
         bool_splitnotshown = false;

         if(bool_splitlayout) {
            if(false == same_layout) {
               /// no-split -> split: move the content and fixup the controls
               tc.Visibility = Visibility.Collapsed;
               // A WPF element can have only one parent, so each grid is detached from its tab
               // before it goes into its split pane, and the reverse below.
               history.Content = null;
               hbbp.Children.Add(hbb);
               skiptab.Content = null;
               sbbp.Children.Add(sbb);

               gs.Visibility = Visibility.Visible;
            }

            // In split mode the history toolbar keeps its Settings button; the skips toolbar hides
            // its own and shows pane titles instead.
            tab_separator.Visibility = Visibility.Collapsed;
            settings_menu.Visibility = Visibility.Collapsed;
            history_title.Visibility = Visibility.Visible;
            skips_title.Visibility = Visibility.Visible;
         }
         else {
            if(false == same_layout) {
               /// split -> no-split: move the content and fixup the controls
               gs.Visibility = Visibility.Collapsed;
               hbbp.Children.Remove(hbb);
               history.Content = hbb;
               sbbp.Children.Remove(sbb);
               skiptab.Content = sbb;

               tc.Visibility = Visibility.Visible;
            }

            tab_separator.Visibility = Visibility.Visible;
            settings_menu.Visibility = Visibility.Visible;
            history_title.Visibility = Visibility.Collapsed;
            skips_title.Visibility = Visibility.Collapsed;
         }
         // Tool windows are refreshed and config saved only when the layout really changed, and
         // the save waits until after the first Loaded.
         if(false == same_layout) {
            VaDebuggerToolsPackage.instance.RefreshToolWindows();
            if(bool_enabled) {
               package.SaveConfig(false, true);
            }
         }
      }

      internal void UpdateShowAll() {
      }

      public bool IsDefaultSkipsSelected() {
         return bool_selecteddefaultskips;
      }

      /// <summary>
      /// Returns early when the value is unchanged; otherwise sets history_list.IsEnabled from the
      /// previous value, then stores the new one.
      /// </summary>
      public void SetDefaultSkipsSelected(bool bool_isdefault) {
         if(bool_selecteddefaultskips == bool_isdefault) {
            return;
         }

         if(bool_selecteddefaultskips) {
            history_list.IsEnabled = false;
         }
         else {
            history_list.IsEnabled = true;
         }
         bool_selecteddefaultskips = bool_isdefault;
      }

      /// <summary>
      /// Sorts both lists by the stored column header and direction; SortChanged then finds nothing
      /// new and does not save.
      /// </summary>
      public void ApplySort() {
         history_list.Sort(config.history_sort_column, config.history_sort_ascending ? ListSortDirection.Ascending : ListSortDirection.Descending);
         skip_list.Sort(config.skips_sort_column, config.skips_sort_ascending ? ListSortDirection.Ascending : ListSortDirection.Descending);
      }

      /// <summary>
      /// Each on* forwarder re-raises its public event with the same sender and args; the null
      /// check covers an event with no subscribers.
      /// </summary>
      private void onIsGlobal_history(object sender, RoutedEventArgs e) {
         if(IsGlobalHistoryChanged != null) {
            IsGlobalHistoryChanged(sender, e);
         }
      }

      private void onIsGlobal_skips(object sender, RoutedEventArgs e) {
         if(IsGlobalSkipsChanged != null) {
            IsGlobalSkipsChanged(sender, e);
         }
      }

      private void onSkipEnabledChanged_history(object sender, RoutedEventArgs e) {
         if(SkipEnabledHistoryChanged != null) {
            SkipEnabledHistoryChanged(sender, e);
         }
      }

      private void onSkipEnabledChanged_skips(object sender, RoutedEventArgs e) {
         if(SkipEnabledSkipsChanged != null) {
            SkipEnabledSkipsChanged(sender, e);
         }
      }

      private void onAllTemplatesChanged_history(object sender, RoutedEventArgs e) {
         if(AllTemplatesHistoryChanged != null) {
            AllTemplatesHistoryChanged(sender, e);
         }
      }

      private void onAllTemplatesChanged_skips(object sender, RoutedEventArgs e) {
         if(AllTemplatesSkipsChanged != null) {
            AllTemplatesSkipsChanged(sender, e);
         }
      }

      /// <summary>
      /// DescriptionChangedEventArgs is cast to RoutedEventArgs so the value fits the shared
      /// RoutedEventHandler signature.
      /// </summary>
      private void onDescriptionTextChanged_history(object sender, DescriptionChangedEventArgs e) {
         if(DescriptionHistoryChanged != null) {
            DescriptionHistoryChanged(sender, (RoutedEventArgs) e);
         }
      }

      private void onDescriptionTextChanged_skips(object sender, DescriptionChangedEventArgs e) {
         if(DescriptionSkipsChanged != null) {
            DescriptionSkipsChanged(sender, (RoutedEventArgs) e);
         }
      }

      private void onShowDefaultSkipsClick(object sender, RoutedEventArgs e) {
         if(ShowDefaultSkipsClick != null) {
            ShowDefaultSkipsClick(sender, e);
         }
      }

      private void onDeleteSkipClick(object sender, RoutedEventArgs e) {
         if(DeleteSkipClick != null) {
            DeleteSkipClick(sender, e);
         }
      }

      private void onDeleteSkipsClick(object sender, RoutedEventArgs e) {
         if(DeleteSkipsClick != null) {
            DeleteSkipsClick(sender, e);
         }
      }

      private void onListViewItemDoubleClick(object sender, RoutedEventArgs e) {
         if(ListViewItemDoubleClick != null) {
            ListViewItemDoubleClick(sender, e);
         }
      }

      private void onListViewItemToggleEnable(object sender, RoutedEventArgs e) {
         if(ListViewItemToggleEnable != null) {
            ListViewItemToggleEnable(sender, e);
         }
      }

      private void onOnlineHelpClick(object sender, RoutedEventArgs e) {
         if(OnlineHelpClick != null) {
            OnlineHelpClick(sender, e);
         }
      }

      private void onListViewItemToggle(object sender, ToggleEventArgs e) {
         if(ListViewItemToggle != null) {
            ListViewItemToggle(sender, (RoutedEventArgs) e);
         }
      }

      /// <summary>
      /// Delete is enabled only when at least one row is selected and none has is_default set. For
      /// example, two custom rows enable it, while a custom row plus a default row disables it.
      /// </summary>
      private void onSelectionChanged_skips(object sender, SelectionChangedEventArgs e) {
         bool en = skip_list.SelectedItems.Count > 0;
         if(en) {
            // Items are read through dynamic, so any selected item type is accepted as long as it
            // exposes is_default at run time.
            foreach(dynamic item in skip_list.SelectedItems) {
               if(item.is_default) {
                  en = false;
                  break;
               }
            }
         }
         if(delete_button.IsEnabled != en) {
            delete_button.IsEnabled = en;
         }
      }

      /// <summary>
      /// Delete acts once per key press, not on auto-repeat, and only with a selection.
      /// </summary>
      private void onKeyDown_skips(object sender, KeyEventArgs e) {
         if(Key.Delete == e.Key && false == e.IsRepeat && skip_list.SelectedItems.Count > 0) onDeleteSkipsClick(null, null);
      }

      private void onPreviewKeyDown_skips(object sender, KeyEventArgs e) {
         // Space toggles skip, G toggles global and A toggles all templates, each only with no
         // modifier keys, no auto-repeat and at least one row selected; Handled stops the list
         // from also treating the key as its own input.
         if(Key.Space == e.Key && ModifierKeys.None == Keyboard.Modifiers && false == e.IsRepeat && skip_list.SelectedItems.Count > 0) { onListViewItemToggleEnable(sender, null); e.Handled = true; }
         if(Key.G == e.Key && ModifierKeys.None == Keyboard.Modifiers && false == e.IsRepeat && skip_list.SelectedItems.Count > 0) { onListViewItemToggle(sender, new ToggleEventArgs(ToggleEventArgs.ToggleKind.Global)); e.Handled = true; }
         if(Key.A == e.Key && ModifierKeys.None == Keyboard.Modifiers && false == e.IsRepeat && skip_list.SelectedItems.Count > 0) { onListViewItemToggle(sender, new ToggleEventArgs(ToggleEventArgs.ToggleKind.AllTemplates)); e.Handled = true; }
      }

      /// <summary>
      /// Same keys as the skips handler, but gated on the history list's selection.
      /// </summary>
      private void onPreviewKeyDown_DebugEvents(object sender, KeyEventArgs e) {
         if(Key.Space == e.Key && ModifierKeys.None == Keyboard.Modifiers && false == e.IsRepeat && history_list.SelectedItems.Count > 0) { onListViewItemToggleEnable(sender, null); e.Handled = true; }
         if(Key.G == e.Key && ModifierKeys.None == Keyboard.Modifiers && false == e.IsRepeat && history_list.SelectedItems.Count > 0) { onListViewItemToggle(sender, new ToggleEventArgs(ToggleEventArgs.ToggleKind.Global)); e.Handled = true; }
         if(Key.A == e.Key && ModifierKeys.None == Keyboard.Modifiers && false == e.IsRepeat && history_list.SelectedItems.Count > 0) { onListViewItemToggle(sender, new ToggleEventArgs(ToggleEventArgs.ToggleKind.AllTemplates)); e.Handled = true; }
      }

      private void onAutoClearClick(object sender, RoutedEventArgs e) {
         if(AutoClearClick != null) {
            AutoClearClick(sender, e);
         }
      }

      private void onClearHistoryClick(object sender, RoutedEventArgs e) {
         if(ClearHistoryClick != null) {
            ClearHistoryClick(sender, e);
         }
      }

      private void onShowAllClick(object sender, RoutedEventArgs e) {
         if(ShowAllClick != null) {
            ShowAllClick(sender, e);
         }
      }

      private void onChangeSplitLayoutClick(object sender, RoutedEventArgs e) {
         if(ChangeSplitLayoutClick != null) {
            ChangeSplitLayoutClick(sender, e);
         }
      }

      private void onSelectionChanged_tab(object sender, RoutedEventArgs e) {
         if(TabSelectionChanged != null) {
            TabSelectionChanged(sender, e);
         }
      }

      private void onSettingsPopup(object sender, RoutedEventArgs e) {
         if(SettingsPopup != null) {
            SettingsPopup(sender, e);
         }
      }

      private void onShowModuleColumnClick(object sender, RoutedEventArgs e) {
         if(ShowModuleColumnClick != null) {
            ShowModuleColumnClick(sender, e);
         }
      }

      private void onShowFilenameColumnClick(object sender, RoutedEventArgs e) {
         if(ShowFilenameColumnClick != null) {
            ShowFilenameColumnClick(sender, e);
         }
      }

      private void onShowEventColumnClick(object sender, RoutedEventArgs e) {
         if(ShowEventColumnClick != null) {
            ShowEventColumnClick(sender, e);
         }
      }

      private void onShowTimeColumnClick(object sender, RoutedEventArgs e) {
         if(ShowTimeColumnClick != null) {
            ShowTimeColumnClick(sender, e);
         }
      }

      private void onAllTemplatesClick(object sender, RoutedEventArgs e) {
         if(AllTemplatesClick != null) {
            AllTemplatesClick(sender, e);
         }
      }

      /// <summary>
      /// Only the theme context is released; the event subscriptions made in the constructor stay
      /// in place.
      /// </summary>
      public void Dispose() {
         if(theme != null) {
            theme.Dispose();
            theme = null;
         }
      }

   }
}
