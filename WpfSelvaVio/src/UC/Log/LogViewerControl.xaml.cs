/*
 * Code-behind for a log list view: it creates its view model from the service locator's
 * ILogDataStore, binds the message filter and event count while activated, and answers the view
 * model's export and settings interactions with dialogs. Sort state lives in _lastHeaderClicked
 * and _lastSort, which SortByRegistrationTime seeds with a newest-first time sort at activation
 * and GridViewColumnHeaderClickedHandler then toggles on each header click. Mouse handlers replace
 * the ListView's own click selection, and OnSelectionChanged copies the resulting selection into
 * the view model. Row load and unload events keep each entry's visibility flag and seen state
 * current, and OnLayoutUpdated scrolls to the newest store entry when auto-scroll is on.
 */
using Aga.Controls.Tree;
using LogViewer.Core;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Wpf_SelvaVio.Helper;
using Wpf_SelvaVio.UC.Log.ViewModel;
using LogViewerViewModel = Wpf_SelvaVio.UC.Log.ViewModel.LogViewerViewModel;

namespace Wpf_SelvaVio.UC.Log
{
    /// <summary>
    /// Logika interakcji dla klasy LogViewerControl.xaml
    /// </summary>
    public partial class LogViewerControl : ReactiveUserControl<LogViewerViewModel>
    {
        /// <summary>
        /// Last store entry that OnLayoutUpdated scrolled to; a new scroll happens only when the
        /// store's last entry differs from it.
        /// </summary>
        private LogModel _lastAddeditem;
        public LogViewerControl()
        {
            InitializeComponent();

            // DataContext and ViewModel point to the same instance, so XAML bindings and the
            // reactive Bind calls below work on one view model.
            DataContext = ViewModel = new LogViewerViewModel(Locator.Current.GetService<ILogDataStore>());

            this.WhenActivated(d =>
            {
                this.Bind(ViewModel, x => x.MessageFilter, y => y.txtMessageFilter.Text)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel, x => x.Items.Count, y => y.txtEventsCount.Text)
                    .DisposeWith(d);

                //interactions
                ViewModel.SelectExportModeInteraction.RegisterHandler(interaction =>
                {
                    // Modal export dialog, owned by the control's parent only when that parent is
                    // a Window, and centred on it.
                    var exportWindow = new ExportLogsWindow
                    {
                        Owner = Parent as Window,
                        ShowInTaskbar = false,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    // A confirmed dialog hands its settings back to the view model; a cancelled
                    // one yields null, so null means no export was chosen.
                    if (exportWindow.ShowDialog().Value)
                    {
                        interaction.SetOutput(exportWindow.ExportLogSettings);
                    }
                    else
                    {
                        interaction.SetOutput(null);
                    }
                }).DisposeWith(d);


                ViewModel.ShowEventsSettingsInteraction.RegisterHandler(interaction =>
                {
                    (Application.Current.MainWindow as MainWindow).ShowUserSettings("Events");
                    interaction.SetOutput(Unit.Default);
                })
                .DisposeWith(d);

                // Runs on every activation, so any sort the user picked is reset to newest-first
                // each time the control is activated.
                SortByRegistrationTime();
            });
        }

        void SortByRegistrationTime()
        {
            var dataView = CollectionViewSource.GetDefaultView(LogListView.ItemsSource);
            dataView.SortDescriptions.Clear();
            // Timestamp descending puts the newest entry at the top.
            dataView.SortDescriptions.Add(new SortDescription("Timestamp", ListSortDirection.Descending));

            // Set the GridViewColumnHeader (_lastHeaderClicked property)
            var column = ((GridView)LogListView.View).Columns.First(c =>
            {
                if (c != null)
                {
                    SortedGridViewColumnHeader header = c.Header as SortedGridViewColumnHeader;
                    // The time column is found by its header text, not by its sort property, so
                    // only a header whose content reads Time matches.
                    if (header != null && header.Content.ToString() == "Time")
                    {
                        return true;
                    }
                }
                return false;
            });

            if (column != null)
            {
                var header = GetHeaderForColumn(LogListView, column);

                // Seeding these fields lets the next click on the Time header take the same-header
                // path and flip the direction, instead of starting over as a new header at
                // Ascending.
                _lastSort = ListSort.Descending;
                _lastHeaderClicked = header;
                _lastHeaderClicked.SortDirection = _lastSort;
            }

            dataView.Refresh();
        }

        private static SortedGridViewColumnHeader GetHeaderForColumn(ListView listView, GridViewColumn column)
        {
            listView.ApplyTemplate(); // to apply template on ListView in order to make sure that headers are generated.

            // Matches a generated header to the column through its Column property; returns null
            // if no generated header matches.
            foreach (var header in listView.FindVisualChildren<SortedGridViewColumnHeader>())
            {
                if (header.Column == column)
                {
                    return header;
                }
            }
            return null;
        }
        void OnLayoutUpdated(object sender, EventArgs e)
        {
            // IsChecked is a nullable bool, so only an explicit false turns auto-scroll off; an
            // indeterminate check box still scrolls.
            if (CanAutoScroll.IsChecked == false) return;

            if (ViewModel == null) return;

            LogModel item = ViewModel.DataStore.Last();

            if (item == null) return;

            // LayoutUpdated fires often; comparing against the last scrolled entry means the view
            // scrolls only when a new last entry appears, leaving the user free to scroll away in
            // between.
            if (_lastAddeditem != item)
            {
                _lastAddeditem = item;

                LogListView.ScrollIntoView(item);
            }
        }
        void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListView view = sender as ListView;

            if (view != null)
            {
                // The view model's list is rebuilt from the whole ListView selection on each
                // change rather than patched with the added and removed items; items that are not
                // LogModel are skipped.
                ViewModel.SelectedLogEntries.Clear();
                foreach (var item in view.SelectedItems)
                {
                    var logModel = item as LogModel;
                    if (logModel != null)
                    {
                        ViewModel.SelectedLogEntries.Add(logModel);
                    }
                }
            }
        }

        void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListView view = sender as ListView;
            if (view != null)
            {
                // Walks up from the hit element to the enclosing ListViewItem; a click outside any
                // row finds none and is left alone.
                var hit = VisualTreeHelper.HitTest(view, e.GetPosition(view));
                var o = hit?.VisualHit;
                while (o != null && !(o is ListViewItem)) o = VisualTreeHelper.GetParent(o);
                ListViewItem item = o as ListViewItem;
                // Handling the preview event on an already selected row keeps the right-click from
                // changing the selection, so a multi-row selection survives it.
                if (item != null && item.IsSelected) e.Handled = true;
            }
        }

        void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Any exception raised while changing the selection is swallowed, leaving the
            // selection as it stood at that point.
            try
            {
                ListView view = sender as ListView;
                if (view == null) return;

                bool ctrl_pressed = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
                bool shift_pressed = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;

                ListViewItem lvitem = (e.OriginalSource as DependencyObject).TryFindParent<ListViewItem>();

                if (lvitem == null) return;

                object dataobj = lvitem.Content;

                // Ctrl is tested before Shift, so Ctrl+Shift toggles the clicked row instead of
                // extending a range; a plain click makes the clicked row the only selection.
                if (!ctrl_pressed && !shift_pressed)
                {
                    view.SelectedItems.Clear();
                    view.SelectedItems.Add(dataobj);
                }
                else if (ctrl_pressed)
                {
                    if (view.SelectedItems.Contains(dataobj))
                        view.SelectedItems.Remove(dataobj);
                    else
                        view.SelectedItems.Add(dataobj);
                }
                else if (shift_pressed)
                {
                    // SelectedItem serves as the range anchor, and every row from its index to the
                    // clicked index is added without clearing other selections. Example: anchor at
                    // index 2, a click on row 5 adds rows 2 to 5; a click on row 0 adds rows 0 to
                    // 2.
                    object selobj = view.SelectedItem;

                    int selidx = view.Items.IndexOf(selobj);
                    int curidx = view.Items.IndexOf(dataobj);

                    int firstidx = Math.Min(selidx, curidx);
                    int lastidx = Math.Max(selidx, curidx);

                    for (int i = firstidx; i <= lastidx; i++)
                        view.SelectedItems.Add(view.Items[i]);
                }

            }
            catch (Exception)
            {
            }
        }

        void OnItemLoaded(object sender, RoutedEventArgs e)
        {
            ListViewItem lvItem = sender as ListViewItem;
            if (lvItem != null)
            {
                // The row's Tag carries its LogModel; rows whose Tag is not a LogModel are
                // ignored.
                var item = lvItem.Tag as LogModel;
                if (item != null)
                {
                    // Loaded and Unloaded fire as a row enters and leaves the visual tree, so
                    // IsVisible marks entries that currently have a row, and loading a row also
                    // reports its entry as seen.
                    item.IsVisible = true;
                    ViewModel.MarkAsSeen(item);
                }
            }
        }
        void OnItemUnloaded(object sender, RoutedEventArgs e)
        {
            ListViewItem lvItem = sender as ListViewItem;
            if (lvItem != null)
            {
                var item = lvItem.Tag as LogModel;
                if (item != null) item.IsVisible = false;
            }
        }

        /// <summary>
        /// Header that currently shows the sort arrow, and the arrow's direction;
        /// SortByRegistrationTime also sets both.
        /// </summary>
        private SortedGridViewColumnHeader _lastHeaderClicked = null;
        private ListSort _lastSort = ListSort.None;

        protected void GridViewColumnHeaderClickedHandler(object sender,
                                                         RoutedEventArgs e)
        {
            try
            {
                SortedGridViewColumnHeader headerClicked = e.OriginalSource as SortedGridViewColumnHeader;

                // Padding-role headers, which have no column of their own, and headers without a
                // column are ignored.
                if (headerClicked != null &&
                    headerClicked.Column != null &&
                    headerClicked.Role != GridViewColumnHeaderRole.Padding)
                {
                    var newSort = ListSort.None;

                    // Arrow state from click history: a new header starts Ascending and the same
                    // header flips; the same header with a None state stays None at this point.
                    if (headerClicked != _lastHeaderClicked)
                    {
                        newSort = ListSort.Ascending;
                    }
                    else
                    {
                        switch (_lastSort)
                        {
                            case ListSort.Descending:
                                newSort = ListSort.Ascending;
                                break;

                            case ListSort.Ascending:
                                newSort = ListSort.Descending;
                                break;
                        }
                    }

                    // The property to sort on comes from the attached SortPropertyName value on
                    // the header.
                    string sortName = headerClicked.GetValue(GridViewColumnAttachedProperties.SortPropertyNameProperty) as string;

                    var dataView = CollectionViewSource.GetDefaultView(LogListView.ItemsSource);

                    // Sort the data accordingly
                    ListSortDirection dir = ListSortDirection.Ascending;
                    if (dataView.SortDescriptions.Count > 0)
                    {
                        if (dataView.SortDescriptions[0].PropertyName == sortName)
                        {
                            // ListSortDirection has Ascending = 0 and Descending = 1, so (d + 1) %
                            // 2 flips it: Descending gives (1 + 1) % 2 = 0, Ascending. When the
                            // view is already sorted on this property, the arrow follows this real
                            // direction rather than the click history; any other property starts
                            // Ascending.
                            dir = (ListSortDirection)(((int)dataView.SortDescriptions[0].Direction + 1) % 2);
                            if (dir == ListSortDirection.Ascending)
                                newSort = ListSort.Ascending;
                            else
                                newSort = ListSort.Descending;
                        }
                    }

                    // Only one sort key is kept at a time.
                    dataView.SortDescriptions.Clear();
                    dataView.SortDescriptions.Add(new SortDescription(sortName, dir));

                    // Set the Arrow on the column header
                    headerClicked.SortDirection = newSort;

                    if (_lastHeaderClicked != null)
                    {
                        if (_lastHeaderClicked != headerClicked) // Header clicked changed
                        {
                            // Clears the arrow on the previously sorted header.
                            _lastHeaderClicked.SortDirection = ListSort.None;
                        }
                    }

                    _lastHeaderClicked = headerClicked;
                    _lastSort = newSort;
                }
            }
            catch (Exception )
            {
            }
        }
    }
}
