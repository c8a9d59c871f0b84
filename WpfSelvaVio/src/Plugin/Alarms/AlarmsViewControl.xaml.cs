/*
 * Shows device alarms in a sortable list view bound to an AlarmsViewControlViewModel, with
 * per-severity counters, clear and export buttons, and custom click selection. The host sets
 * AlarmManager and NetAdFilters. The Loaded handler uses them to create the view model when none
 * exists. WhenActivated then wires the bindings, the clear-confirmation and export-file
 * interaction handlers, and a default sort by registration time, all released with the activation.
 * The default sort and the header click handler share _lastHeaderClicked and _lastSort, so only
 * one header carries a sort arrow. Dispose passes on to the view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Aga.Controls.Tree;
using ReactiveUI;
using SeldeVo.Alarms;
using Wpf_SelvaVio.Helper;
using Wpf_SelvaVio.Plugin.Alarms.ViewModels;
using Wpf_SelvaVio.UC;


namespace Wpf_SelvaVio.Plugin.Alarms
{
    /// <summary>
    /// Logica di interazione per AlarmsViewControl.xaml
    /// </summary>
    public partial class AlarmsViewControl : ReactiveUserControl<AlarmsViewControlViewModel>, IDisposable
    {
        #region Privati
        /// <summary>
        /// Header that currently shows the sort arrow. It is compared by reference, so a click on
        /// it toggles the direction, while a click on any other header starts ascending.
        /// </summary>
        private SortedGridViewColumnHeader _lastHeaderClicked;
        /// <summary>
        /// Direction shown on _lastHeaderClicked. Empty stays Empty when the same header is clicked
        /// again.
        /// </summary>
        private ListSort _lastSort;
        #endregion

        #region Pubblici
        /// <summary>
        /// Passed to the view model constructor. Its Descriptor.UseTimeStamp also decides whether
        /// the device-time column is kept, so it must be set before Loaded runs without a
        /// ViewModel.
        /// </summary>
        public IDeviceNewAlarmManager AlarmManager { get; set; }
        public List<byte> NetAdFilters { get; set; }
        #endregion
        
        #region Costruttori
        public AlarmsViewControl()
        {
            InitializeComponent();

            // Everything registered with DisposeWith(d) is released on deactivation and registered
            // again on the next activation, so the interaction handlers never pile up.
            this.WhenActivated(d =>
            {
                this.OneWayBind(ViewModel, x => x.Items, x => x.lvwAlarms.ItemsSource).DisposeWith(d);
                this.OneWayBind(ViewModel, x => x.TotalEvents, x => x.txtEventsTotal.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, x => x.TotalEventsToSee, x => x.txtEventsToSee.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, x => x.ActiveWarning, x => x.txtWarningActive.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, x => x.ResolvedWarning, x => x.txtWarningResolved.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, x => x.ActiveAlarm, x => x.txtAlarmActive.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, x => x.ResolvedAlarm, x => x.txtAlarmResolved.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, x => x.ActiveCritical, x => x.txtCriticalActive.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, x => x.ResolvedCritical, x => x.txtCriticalResolved.Text).DisposeWith(d);

                this.BindCommand(ViewModel, vm => vm.ClearCommand, v => v.btnClear).DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.ExportAlarmsCommand, v => v.btnExport).DisposeWith(d);

                // Only Yes yields true; No, Cancel and closing the box all yield false.
                ViewModel.ConfirmClearInteraction.RegisterHandler(interaction => 
                { 
                    if (MyMessageBox.Show(interaction.Input, MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        interaction.SetOutput(true);
                    }
                    else
                    {
                        interaction.SetOutput(false);
                    }
                }).DisposeWith(d);

                // A cancelled dialog hands null to the view model instead of a file name.
                ViewModel.SelectExportFileInteraction.RegisterHandler(interaction =>
                {
                    Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog
                    {
                        Filter = "Device alarms (*.xwda)|*.xwda"
                    };
                    if (dlg.ShowDialog() == true)
                    {
                        interaction.SetOutput(dlg.FileName);
                    }
                    else
                    {
                        interaction.SetOutput(null);
                    }
                }).DisposeWith(d);

                // Runs after the ItemsSource binding is set up, because it takes the default view
                // of lvwAlarms.ItemsSource.
                SortByRegistrationTime();

            });
        }
        #endregion

        #region Gestione evento
        /// <summary>
        /// Builds the view model only the first time; a later Loaded keeps the existing one.
        /// DataContext is set as well, for any XAML bindings.
        /// </summary>
        private void ReactiveUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
            {
                ViewModel = new AlarmsViewControlViewModel(AlarmManager, NetAdFilters);
                DataContext = ViewModel;

                // Without device time stamps the device-time column is removed from the grid view,
                // once, when the view model is created.
                if (!AlarmManager.AlarmManager.Descriptor.UseTimeStamp)
                {
                    GridView view = lvwAlarms.View as GridView;
                    if (view != null)
                    {
                        view.Columns.Remove(colDeviceTime);
                    }

                }

            }
        }

        /// <summary>
        /// Replaces any sort with RegistrationTime descending, then records the "Registration Time"
        /// header as last clicked with a descending arrow. A later click on it therefore flips to
        /// ascending.
        /// </summary>
        private void SortByRegistrationTime()
        {
            ICollectionView dataView = CollectionViewSource.GetDefaultView(lvwAlarms.ItemsSource);

            dataView.SortDescriptions.Clear();
            dataView.SortDescriptions.Add(new SortDescription("RegistrationTime", ListSortDirection.Descending));

            // Matches the header by its displayed text. First throws InvalidOperationException
            // when no header matches.
            GridViewColumn column = ((GridView)lvwAlarms.View).Columns.First(c => c != null && c.Header is SortedGridViewColumnHeader && (((SortedGridViewColumnHeader)c.Header).Content.ToString() == "Registration Time"));

            if (column != null)
            {
                SortedGridViewColumnHeader header = GetHeaderForColumn(lvwAlarms, column);
                _lastSort = ListSort.Descending;
                _lastHeaderClicked = header;
                _lastHeaderClicked.SortDirection = _lastSort;
            }

            dataView.Refresh();
        }

        /// <summary>
        /// Applies the template so the header containers exist, then searches the visual
        /// descendants for the header whose Column is this column; returns null when none is found.
        /// </summary>
        private static SortedGridViewColumnHeader GetHeaderForColumn(ListView listView, GridViewColumn column)
        {
            listView.ApplyTemplate();

            foreach (SortedGridViewColumnHeader child in UI.FindVisualChildren<SortedGridViewColumnHeader>(listView))
            {
                if (child.Column == column)
                {
                    return child;
                }
            }
            return null;
        }


        private void OnLayoutUpdated(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Marks a right-button press on an already selected item as handled, so the current
        /// selection, including a multi-selection, is not changed. A press on an unselected item or
        /// on empty space gets the default handling.
        /// </summary>
        private void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListView lv = sender as ListView;
            if (lv != null)
            {
                HitTestResult r = VisualTreeHelper.HitTest(lv, e.GetPosition(lv));
                DependencyObject obj = r?.VisualHit;

                // The hit visual is usually a child inside the row, so this walks up until it
                // reaches the containing ListViewItem or runs out of parents.
                while (obj != null && !(obj is ListViewItem))
                    obj = VisualTreeHelper.GetParent(obj);

                ListViewItem li = obj as ListViewItem;

                if (li != null && li.IsSelected)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Left-button release drives selection here. A release outside any row clears the
        /// selection. A plain click marks the alarm seen and selects only it. Ctrl toggles the
        /// item. Shift adds a range. Exceptions are swallowed.
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ListView lv = sender as ListView;
            if (lv != null)
            {
                try
                {
                    ListViewItem selectedItem = UI.TryFindParent<ListViewItem>(e.OriginalSource as DependencyObject);

                    if (selectedItem == null)
                    {
                        lv.SelectedItems.Clear();
                        return;
                    }

                    // Ctrl is tested before Shift, so Ctrl+Shift acts as a Ctrl toggle.
                    bool IsKeyControl = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
                    bool IsKeyShiftDown = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;

                    var alm = selectedItem.Content as AlarmItemViewModel;
                    if (alm != null)
                    {
                        if (!IsKeyControl && !IsKeyShiftDown)
                        {
                            // Only a plain click marks the alarm as seen.
                            alm.AlarmData.IsSeen = true;

                            lv.SelectedItems.Clear();
                            lv.SelectedItems.Add(alm);
                        }
                        else if (IsKeyControl)
                        {
                            if (lv.SelectedItems.Contains(alm))
                            {
                                lv.SelectedItems.Remove(alm);
                            }
                            else
                            {
                                lv.SelectedItems.Add(alm);
                            }
                        }
                        else if (IsKeyShiftDown)
                        {
                            // The range is anchored at SelectedItem, the first selected item.
                            // Example: anchor at index 5 and a click at index 2 add items 2 to 5,
                            // and earlier selections outside that range stay selected.
                            var firstValue = lv.SelectedItem;
                            int firstIndex = lv.Items.IndexOf(firstValue);
                            int clickedIndex = lv.Items.IndexOf(alm);
                            int start = Math.Min(firstIndex, clickedIndex);
                            int end = Math.Max(firstIndex, clickedIndex);

                            //all the data between start and end are selected
                            for (int i = start; i <= end; ++i)
                                lv.SelectedItems.Add(lv.Items[i]);
                        }
                    }
                }
                catch (Exception)
                {
                    
                }
            }
        }

        private void OnItemLoaded(object sender, RoutedEventArgs e)
        {
        }

        private void OnItemUnloaded(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// Sorts by the clicked header, skipping the padding header. The arrow direction is chosen
        /// from the header state first, then realigned with the view's actual sort when that sort
        /// is already on the same property.
        /// </summary>
        protected void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            try
            {
                if (e.OriginalSource is SortedGridViewColumnHeader headerClicked
                    && headerClicked.Column != null
                    && headerClicked.Role != GridViewColumnHeaderRole.Padding)
                {
                    ListSort direction = ListSort.Empty;

                    if (!ReferenceEquals(headerClicked, _lastHeaderClicked))
                    {
                        direction = ListSort.Ascending;
                    }
                    else
                    {
                        direction = _lastSort == ListSort.Ascending ? ListSort.Descending : _lastSort == ListSort.Descending ? ListSort.Ascending : ListSort.Empty;
                    }

                    // Retrieve the bound column name.
                    string boundPropertyName
                        = headerClicked.GetValue(GridViewColumnAttachedProperties.SortPropertyNameProperty) as string;

                    ICollectionView dataView = CollectionViewSource.GetDefaultView(lvwAlarms.ItemsSource);
                    ListSortDirection sortDirection = ListSortDirection.Ascending;

                    // Example: after the default sort (RegistrationTime descending), a click on
                    // the header bound to RegistrationTime gives Ascending. A different property
                    // always starts Ascending.
                    if (dataView.SortDescriptions.Count > 0)
                    {
                        if (dataView.SortDescriptions[0].PropertyName == boundPropertyName)
                        {
                            sortDirection = (dataView.SortDescriptions[0].Direction == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;

                            if (sortDirection == ListSortDirection.Ascending)
                                direction = ListSort.Ascending;
                            else
                                direction = ListSort.Descending;
                        }
                    }

                    // Only one sort description is kept, so a new column replaces the previous
                    // sort rather than adding a secondary key.
                    dataView.SortDescriptions.Clear();
                    dataView.SortDescriptions.Add(new SortDescription(boundPropertyName, sortDirection));

                    // Apply an arrow direction onto the header.
                    headerClicked.SortDirection = direction;

                    // Remove the arrow from the previously sorted header.
                    if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
                    {
                        _lastHeaderClicked.SortDirection = ListSort.Empty;
                    }

                    _lastHeaderClicked = headerClicked;
                    _lastSort = direction;
                }
            }
            catch (Exception)
            {
                
            }
        }
        #endregion

        #region Metodi
        /// <summary>
        /// Disposes only the view model; the hosts call this when they unload or detach.
        /// </summary>
        public void Dispose()
        {
            ViewModel?.Dispose();
        }
        #endregion

    }



}
