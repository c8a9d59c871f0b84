/*
 * A WPF user control that shows a calculation's solutions in the dgvSolutions grid. It hands copy,
 * paste, group creation and file writing to that grid, and raises events for the host to handle
 * copy, clearing, deleting and showing a frequency. Preview mouse handlers take over selection
 * from the grid. Button-down toggles or extends the selection with Ctrl or Shift, stores a start
 * point and picks a drag mode. Moving past the system drag distance starts a drag, and button-up
 * with no modifier asks the host to clear the selection before selecting the clicked row. A drag
 * carries either the selected rows or every row sharing the clicked row's group index, with an
 * adorner following the pointer until the blocking DoDragDrop returns.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

using SeldeVo;
using System.Windows.Threading;
using Wpf_SelvaVio.Intermodulation.ViewModels;
using Wpf_SelvaVio.Frequency_Tool;

namespace Wpf_SelvaVio.Intermodulation
{
    /// <summary>
    /// Logica di interazione per IntermFreqTableCtrl.xaml
    /// </summary>
    public partial class IntermFreqTableCtrl : UserControl
    {

        /// <summary>
        /// Has the same shape as the GetPosition method of mouse and drag event arguments, so
        /// handlers can pass e.GetPosition directly to the row hit-test helpers.
        /// </summary>
        public delegate Point GetDragDropPosition(IInputElement inputElement);

        public event EventHandler CopyRequired;
        /// <summary>
        /// Raised on a plain left-button release over a row, just before that row is added to the
        /// selection, so the host can clear any selection it keeps elsewhere.
        /// </summary>
        public event EventHandler ClearSelectedRequired;
        public event EventHandler DeleteSelectedRequired;
        /// <summary>
        /// Raised by a double-click on a DataGridHeaderBorder or by the show-frequency menu item,
        /// carrying the selected SolutionViewModel.
        /// </summary>
        public event SolutionDoubleClickedHandler FrequencyDoubleClicked;
        public bool ShowContextMenu
        {
            get { return (bool)GetValue(ShowContextMenuProperty); }
            // Only assignments made through this wrapper reach the grid, because a binding or
            // style sets the dependency property directly and leaves dgvSolutions.ShowContextMenu
            // unchanged.
            set
            {
                SetValue(ShowContextMenuProperty, value);
                dgvSolutions.ShowContextMenu = value;
            }
        }

        public static readonly DependencyProperty ShowContextMenuProperty = DependencyProperty.Register(
            "ShowContextMenu",
            typeof(bool),
            typeof(IntermFreqTableCtrl),
            new PropertyMetadata(false));

        /// <summary>
        /// The calculation shown: its solutions are the rows, a row selected when its solution is.
        /// </summary>
        public SolutionCalculationViewModel ViewModel
        {
            get { return _viewModel; }
            // Each assignment builds a new row style that binds DataGridRow.IsSelected two-way to
            // the item's IsSelected, so grid selection and the view models stay in step; a null
            // value empties the grid's ItemsSource.
            internal set
            {
                _viewModel = value;
                Style rowStyle = new Style(typeof(DataGridRow));
                rowStyle.Setters.Add(new Setter(DataGridRow.IsSelectedProperty, new System.Windows.Data.Binding("IsSelected") { Mode = System.Windows.Data.BindingMode.TwoWay }));
                dgvSolutions.RowStyle = rowStyle;
                dgvSolutions.ItemsSource = value?.Solutions;
            }
        }
        private SolutionCalculationViewModel _viewModel;

        int prevRowIndex = -1;
        private object draggedItem;
        private Point startPoint;

        public IntermFreqTableCtrl()
        {
            InitializeComponent();
            // At construction the dependency property still holds its default of false.
            dgvSolutions.ShowContextMenu = ShowContextMenu;
            // Copy is passed on to the host with the grid as sender, while paste is handled inside
            // this control.
            dgvSolutions.CopyRequired += (s, e) =>
            {
                CopyRequired?.Invoke(s, e);
            };
            dgvSolutions.PasteRequired += (s, e) =>
            {
                ExecutePaste();
            };

        }
        private void DgvSolutions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Makes WPF query command CanExecute again so commands that depend on the selection
            // update at once.
            CommandManager.InvalidateRequerySuggested();
        }

        public void SetModify(bool EnModify)
        {
            if (EnModify)
                dgvSolutions.IsReadOnly = false;
            else
                dgvSolutions.IsReadOnly = true;
        }

        public List<RangeFreq> GetAllSolutions()
        {
            return dgvSolutions.GetAllSolutions();
        }

        public ChMem CreateGroupFromIntermodulation(int indGroup, bool expandlastfreq = false, bool inside_hidden = false, bool inside_locked = true, bool outside_hidden = true, bool outside_locked = true)
        {
            return dgvSolutions.CreateGroupFromIntermodulation(indGroup, expandlastfreq, inside_hidden, inside_locked, outside_hidden, outside_locked);
        }

        public void WriteIntermodulationToFile(int group, bool inside_hidden, bool inside_locked, bool outside_hidden, bool outside_locked, string Name, string Description)
        {
            dgvSolutions.WriteIntermodulationToFile(group, inside_hidden, inside_locked, outside_hidden, outside_locked, Name, Description);
        }

        /// <summary>
        /// The selection is always cleared first, so SelectAll(false) leaves no row selected; with
        /// the IsSelected binding each added item also marks its view model.
        /// </summary>
        public void SelectAll(bool select)
        {
            dgvSolutions.SelectedItems.Clear();
            if (select)
            {
                foreach (var item in dgvSolutions.Items)
                {
                    dgvSolutions.SelectedItems.Add(item);
                }
            }
        }

        public void ClearAll()
        {
            _ranges.Clear();
        }

        #region DRAG
        #region DRAG OVER
        private FrequencyDragAdorner _dragAdorner;
        private AdornerLayer _layer;

        private bool _dragIsOutOfScope;
        /// <summary>
        /// Pointer position relative to dgvSolutions, stored on button-down after a row was hit;
        /// used for the drag threshold and the adorner's vertical offset.
        /// </summary>
        private Point _startDragPosition;


        /// <summary>
        /// While this is None, mouse moves never start a drag; it is reset on button-up, after a
        /// drag, and by clicks on scroll bars or made during editing.
        /// </summary>
        private DragMode _dragMode = DragMode.None;
        private enum DragMode { None, SelectedRows, GroupedRows };

        private void sourceDataGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Control_DragEnter(object sender, DragEventArgs e)
        {
        }

        /// <summary>
        /// Hooked only for the length of a drag. With a start Y of 40 and the pointer at (120, 100)
        /// on the grid, the adorner gets OffsetLeft 120 and OffsetTop 60, so it moves with the
        /// pointer from where the press happened.
        /// </summary>
        private void Control_DragOver(object sender, DragEventArgs e)
        {
            if (_dragAdorner != null)
            {
                _dragAdorner.Visibility = System.Windows.Visibility.Visible;
                _dragAdorner.OffsetLeft = e.GetPosition(dgvSolutions).X;
                _dragAdorner.OffsetTop = e.GetPosition(dgvSolutions).Y - _startDragPosition.Y;
            }
        }

        /// <summary>
        /// DragLeave also arrives as the pointer crosses child elements, so the adorner is hidden
        /// only when the event comes from this control itself and the point lies outside its
        /// content bounds.
        /// </summary>
        private void Control_DragLeave(object sender, DragEventArgs e)
        {
            if (e.Source == this)
            {
                Point point = e.GetPosition(this);
                var bounds = VisualTreeHelper.GetContentBounds(this);
                if (!bounds.Contains(point))
                {
                    _dragIsOutOfScope = true;
                    _dragAdorner.Visibility = System.Windows.Visibility.Hidden;
                    e.Handled = true;
                }
            }
        }

        private void InitializeAdorner(DataGridRow item, FrequencyDragData dragData)
        {
            // The adorner is placed on the adorner layer found from dgvSolutions and is removed
            // again in BeginDrag once DoDragDrop returns.
            _dragAdorner = new FrequencyDragAdorner(item, dragData);
            _layer = AdornerLayer.GetAdornerLayer(dgvSolutions);
            _layer.Add(_dragAdorner);
        }

        #endregion

        /// <summary>
        /// Ending any pending drag comes first, so a release outside every row still cancels it.
        /// With no modifier held, the clicked row is selected here, on release, so pressing on an
        /// already selected row and dragging keeps a multi-row selection.
        /// </summary>
        private void DataGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            draggedItem = null;
            _dragMode = DragMode.None;
            int rowindx = GetGetDataGridItemCurrentRowIndex(e.GetPosition);
            if (rowindx < 0) return;
            var item = dgvSolutions.Items[rowindx] as SolutionViewModel;
            if (item == null) return;

            if (Keyboard.IsKeyUp(Key.LeftCtrl) && Keyboard.IsKeyUp(Key.RightCtrl) && Keyboard.IsKeyUp(Key.LeftShift) && Keyboard.IsKeyUp(Key.RightShift))
            {
                ClearSelectedRequired?.Invoke(this, new EventArgs());
                dgvSolutions.SelectedItems.Add(item);
            }
            // Marked handled only when a row was hit, keeping the grid's own release handling away
            // from rows.
            e.Handled = true;
        }
        private void DataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            // While a cell is being edited the click stays unhandled so the editing control
            // receives it.
            if (dgvSolutions.IsEditing)
            {
                _dragMode = DragMode.None;
                e.Handled = false;
                return;
            }
            // Clicks on a scroll bar or inside one pass through so scrolling still works.
            if (e.OriginalSource.GetType() == typeof(System.Windows.Controls.Primitives.ScrollBar) || Util.FindAncestor<System.Windows.Controls.Primitives.ScrollBar>(e.OriginalSource as DependencyObject) != null)
            {
                _dragMode = DragMode.None;
                return;
            }

            // A press on a DataGridHeaderBorder or inside one chooses SelectedRows; a press
            // anywhere else chooses GroupedRows, which drags the clicked row's whole group.
            if (e.OriginalSource.GetType() == typeof(Microsoft.Windows.Themes.DataGridHeaderBorder) || Util.FindAncestor<Microsoft.Windows.Themes.DataGridHeaderBorder>(e.OriginalSource as DependencyObject) != null)
            {
                _dragMode = DragMode.SelectedRows;
            }
            else
            {
                _dragMode = DragMode.GroupedRows;
            }
            int rowindx = GetGetDataGridItemCurrentRowIndex(e.GetPosition);
            if (rowindx < 0) return;
            var item = dgvSolutions.Items[rowindx] as SolutionViewModel;
            if (item == null) return;

            // Ctrl toggles the clicked row in or out of the selection.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {

                if (dgvSolutions.SelectedItems.Contains(item))
                {
                    dgvSolutions.SelectedItems.Remove(item);
                }
                else
                {
                    dgvSolutions.SelectedItems.Add(item);
                }
            }
            else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                // Shift uses the last entry of SelectedItems as the anchor: anchor at index 2 and
                // a click on index 5 adds rows 2 through 5, and a click on index 0 adds rows 0
                // through 2. With nothing selected, only the clicked row is added.
                SolutionViewModel lastitem = dgvSolutions.SelectedItems.Count > 0 ? dgvSolutions.SelectedItems[dgvSolutions.SelectedItems.Count - 1] as SolutionViewModel : null;
                if (lastitem != null)
                {
                    int sIdx = dgvSolutions.Items.IndexOf(lastitem);
                    int eIdx = dgvSolutions.Items.IndexOf(item);
                    int start = Math.Min(sIdx, eIdx);
                    int end = Math.Max(sIdx, eIdx);
                    for (int i = start; i <= end; i++)
                    {
                        dgvSolutions.SelectedItems.Add(dgvSolutions.Items[i]);
                    }
                }
                else
                    dgvSolutions.SelectedItems.Add(item);
            }
            // A plain press changes no selection here; only the start point is stored.
            _startDragPosition = e.GetPosition(dgvSolutions);

            dgvSolutions.Focus();
            // Handling the press stops the grid's own selection logic, which the code above
            // replaces.
            e.Handled = true;
        }

        private void DataGrid_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            /*   if the point moved to the outside data grid then entire selected rows are wrapped to be prepared to be drag*/
            if (_dragMode == DragMode.None) return;


            if (dgvSolutions.IsEditing)
            {
                return;
            }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point position = e.GetPosition(dgvSolutions);
                var movement = _startDragPosition - position;
                // A drag starts only once the pointer has moved further than the system minimum on
                // either axis; with a minimum of 4, a move of 5 pixels to the side starts it and a
                // move of 3 does not.
                if (Math.Abs(movement.X) > SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(movement.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    BeginDrag(e);
                }
            }
        }

        /// <summary>
        /// Works on the row under the current pointer, not the row first pressed; if no realized
        /// row is under the pointer nothing happens and the mode stays set, so a later move can try
        /// again.
        /// </summary>
        private void BeginDrag(MouseEventArgs e)
        {
            int rowindx = GetGetDataGridItemCurrentRowIndex(e.GetPosition);
            if (rowindx < 0) return;
            var item = dgvSolutions.Items[rowindx] as SolutionViewModel;
            if (item == null) return;
            var listSolDrags = new List<SolutionViewModel>();

            switch (_dragMode)
            {
                case DragMode.SelectedRows:
                    // In SelectedRows mode, a single selected row with no modifier held is
                    // replaced by the row under the pointer; a larger selection is dragged as it
                    // is.
                    if (dgvSolutions.SelectedItems.Count == 1 && Keyboard.IsKeyUp(Key.LeftCtrl) && Keyboard.IsKeyUp(Key.RightCtrl) && Keyboard.IsKeyUp(Key.LeftShift) && Keyboard.IsKeyUp(Key.RightShift))
                    {
                        dgvSolutions.SelectedItems.Clear();
                        dgvSolutions.SelectedItems.Add(item);
                    }
                    break;
                case DragMode.GroupedRows:
                    // A negative group index leaves the current selection to be dragged unchanged;
                    // otherwise the selection becomes every row whose solution has the same group
                    // index.
                    int grpindx = item.Solution.GroupIndex;
                    if (grpindx >= 0)
                    {
                        dgvSolutions.SelectedItems.Clear();
                        foreach (SolutionViewModel itm in dgvSolutions.Items)
                        {

                            if (itm.Solution.GroupIndex == grpindx)
                            {
                                dgvSolutions.SelectedItems.Add(itm);
                            }
                        }
                    }
                    break;
                default:
                    return;
            }

            // The selection is copied into a separate list before the drag starts.
            foreach (SolutionViewModel row in dgvSolutions.SelectedItems)
            {
                listSolDrags.Add(row);
            }
            if (listSolDrags.Count > 0)
            {
                // The second argument tells the drop target whether the rows were taken as a whole
                // group.
                FrequencyDragData dragData = new FrequencyDragData(listSolDrags, _dragMode == DragMode.GroupedRows);
                InitializeAdorner(GetGetDataGridItemCurrentRow(e.GetPosition), dragData);
                this.PreviewDragOver += Control_DragOver;
                this.DragLeave += Control_DragLeave;
                DataObject data = new DataObject(IntermodulationMainWnd.DRAG_ASSIGN_FREQ, dragData);
                // DoDragDrop blocks until the drop or cancel, so the handler removal and adorner
                // cleanup below run only after the drag has ended.
                DragDrop.DoDragDrop(dgvSolutions, data, DragDropEffects.Copy);

                this.PreviewDragOver -= Control_DragOver;
                this.DragLeave -= Control_DragLeave;
                if (_dragAdorner != null)
                {
                    AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
                    layer.Remove(_dragAdorner);
                    _dragAdorner = null;
                }
                _dragMode = DragMode.None;
            }
        }

        #region Helper_Functions



        private DataGridRow GetDataGridRowItem(int index)
        {
            // Returns null until the generator has created its containers; rows with no realized
            // container are also null and the hit-test loops skip them.
            if (dgvSolutions.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                return dgvSolutions.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
            return null;
        }

        private bool IsTheMouseOnTarget(Visual target, GetDragDropPosition pos)
        {
            // Both the bounds and the position are measured in the target row's own coordinates,
            // so the test needs no transform.
            var bounds = VisualTreeHelper.GetDescendantBounds(target);
            var mousePos = pos((IInputElement)target);
            return bounds.Contains(mousePos);
        }

        /// <summary>
        /// Linear scan that returns the index of the first realized row containing the pointer, or
        /// -1 if none does.
        /// </summary>
        private int GetGetDataGridItemCurrentRowIndex(GetDragDropPosition pos)
        {
            for (int i = 0; i < dgvSolutions.Items.Count; i++)
            {
                var itm = GetDataGridRowItem(i);
                if (itm != null && IsTheMouseOnTarget(itm, pos))
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Same scan as the index version, returning the DataGridRow itself or null.
        /// </summary>
        private DataGridRow GetGetDataGridItemCurrentRow(GetDragDropPosition pos)
        {
            for (int i = 0; i < dgvSolutions.Items.Count; i++)
            {
                var itm = GetDataGridRowItem(i);
                if (itm != null && IsTheMouseOnTarget(itm, pos))
                {
                    return itm;
                }
            }
            return null;
        }


        #endregion

        #endregion

        private void dgvChMem_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click on a DataGridHeaderBorder raises FrequencyDoubleClicked for the
            // selected solution and stops there, without entering edit mode.
            if (e.OriginalSource.GetType() == typeof(Microsoft.Windows.Themes.DataGridHeaderBorder) || Util.FindAncestor<Microsoft.Windows.Themes.DataGridHeaderBorder>(e.OriginalSource as DependencyObject) != null)
            {
                var dgv = sender as SolutionDataGrid;
                if (dgv != null && dgv.SelectedItem != null)
                {
                    var itm = dgv.SelectedItem as SolutionViewModel;
                    if (itm != null)
                    {
                        FrequencyDoubleClicked?.Invoke(this, itm);

                        e.Handled = true;
                        return;
                    }
                }
            }

            var dep = (UIElement)e.OriginalSource;
            int index = -1;
            // A clicked TextBlock whose Tag holds an integer gives the index passed to EnterEdit;
            // any other source leaves -1.
            var txt = dep as TextBlock;
            if (txt != null)
            {
                if (Int32.TryParse(txt.Tag as string, out var val))
                    index = val;
            }

            if (dgvSolutions.IsEditing)
            {
                // When the row being edited is not the selected row, EnterEdit is first called
                // with false; EnterEdit is then always called with true for the index.
                if (dgvSolutions.EditingRowIndex != dgvSolutions.SelectedIndex)
                {
                    dgvSolutions.EnterEdit(false, false, index);
                }
            }
            dgvSolutions.EnterEdit(true, false, index);
        }

        private void CopyCommand_Click(object sender, RoutedEventArgs e)
        {
            CopyRequired?.Invoke(this, e);
        }

        private void PasteCommand_Click(object sender, RoutedEventArgs e)
        {
            ExecutePaste();
        }

        private void ExecutePaste()
        {
            // Paste works only under the NONE profile; a null ViewModel turns the left side into
            // null, which differs from NONE, so nothing is pasted.
            if (ViewModel?.SolutionsCalculation.Profile != DeviceConstraint.NONE)
                return;
            try
            {
                var strings = ClipboardHelper.ParseClipboardData();
                if (strings != null && strings.Count > 0)
                {
                    var freqs = new List<int>();
                    foreach (var str in strings)
                    {
                        // Only the first cell of each clipboard row is used, read as an integer
                        // number of kHz and turned into Hz by DataConverter.
                        freqs.Add(DataConverter.FreqKHzToHz(int.Parse(str[0])));
                    }
                    int index = dgvSolutions.SelectedIndex;
                    // With no selected row the pasted solutions go in at the top.
                    if (index < 0)
                        index = 0;
                    ViewModel.AddUserSolutions(index, freqs);
                }
            }

            catch (Exception)
            {

            }
        }

        private void dgvSolutions_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marking the wheel event handled keeps it from reaching the grid's scroll viewer, so
            // the wheel does not scroll this grid.
            e.Handled = true;
        }

        private void DataGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Menu items are enabled from the current state each time the menu opens: paste under
            // the same profile rule as ExecutePaste, delete with any selection, show frequency
            // with exactly one selected row.
            mnuPaste.IsEnabled = ViewModel?.SolutionsCalculation.Profile == DeviceConstraint.NONE;
            mnuDelete.IsEnabled = dgvSolutions.SelectedItems.Count > 0;
            mnuShowFreq.IsEnabled = dgvSolutions.SelectedItems.Count == 1;
        }

        private void DeleteCommand_Click(object sender, RoutedEventArgs e)
        {
            DeleteSelectedRequired?.Invoke(this, EventArgs.Empty);
        }

        private void EditTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            var tb = sender as TextBox;
            if (tb != null)
                if (tb.SelectionLength == tb.Text.Length)
                {
                    tb.SelectionLength = 0;
                }
            Console.WriteLine("EditTextBox_PreviewMouseLeftButtonDown");
        }

        private void ShowFreq_Click(object sender, RoutedEventArgs e)
        {
            // Menu version of the header double-click, raising FrequencyDoubleClicked only when
            // the selected item is a SolutionViewModel.
            if(dgvSolutions.SelectedItem!=null)
            {
                var itm = dgvSolutions.SelectedItem as SolutionViewModel;
                if (itm != null)
                {
                    FrequencyDoubleClicked?.Invoke(this, itm);
                }
            }
        }
    }
}
