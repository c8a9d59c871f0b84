using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using SeldeVo;
using Wpf_SelvaVio.Frequency_Tool;
using Wpf_SelvaVio.Intermodulation.ViewModels;

namespace Wpf_SelvaVio.Intermodulation
{
    /// <summary>
    /// Table of calculated solutions (SolutionViewModel rows): frequency, name and noise level.
    /// Ctrl+C and Ctrl+V are handed to the owner, which copies the selection and pastes frequencies.
    /// </summary>
    public class SolutionDataGrid : DataGrid
    {
        public event EventHandler CopyRequired;
        public event EventHandler PasteRequired;

        /// <summary>
        /// The context menu opens only when this is set.
        /// </summary>
        public bool ShowContextMenu { get; set; }

        /// <summary>
        /// A cell is being edited, in row EditingRowIndex (-1 when none).
        /// </summary>
        public bool IsEditing { get; private set; }
        public int EditingRowIndex { get; private set; } = -1;

        public SolutionDataGrid()
        {
            AutoGenerateColumns = false;
            CanUserAddRows = false;
            CanUserDeleteRows = false;
            CanUserSortColumns = false;
            SelectionMode = DataGridSelectionMode.Extended;
            SelectionUnit = DataGridSelectionUnit.FullRow;
            Columns.Add(new DataGridTextColumn { Header = "Frequency (kHz)", Binding = new Binding("FrequencyView"), IsReadOnly = true });
            Columns.Add(new DataGridTextColumn { Header = "Name", Binding = new Binding("Solution.Name") });
            Columns.Add(new DataGridTextColumn { Header = "Noise level", Binding = new Binding("NoiseLevelView"), IsReadOnly = true });
            BeginningEdit += (s, e) => { IsEditing = true; EditingRowIndex = Items.IndexOf(e.Row.Item); };
            CellEditEnding += (s, e) => { IsEditing = false; EditingRowIndex = -1; };
            ContextMenuOpening += (s, e) => e.Handled = !ShowContextMenu;
            PreviewKeyDown += SolutionDataGrid_PreviewKeyDown;
        }

        private void SolutionDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // While a cell is edited the keys stay with its editor.
            if (IsEditing || Keyboard.Modifiers != ModifierKeys.Control)
                return;
            if (e.Key == Key.C)
            {
                CopyRequired?.Invoke(this, EventArgs.Empty);
                e.Handled = true;
            }
            else if (e.Key == Key.V)
            {
                PasteRequired?.Invoke(this, EventArgs.Empty);
                e.Handled = true;
            }
        }

        /// <summary>
        /// With enter, begins editing the selected row in column (the current column when column
        /// is no column index); else ends the edit in progress, dropping it when cancel.
        /// </summary>
        public void EnterEdit(bool enter, bool cancel, int column)
        {
            if (!enter)
            {
                if (cancel)
                    CancelEdit();
                else
                    CommitEdit(DataGridEditingUnit.Row, true);
                return;
            }
            if (SelectedItem == null)
                return;
            DataGridColumn editColumn = column >= 0 && column < Columns.Count ? Columns[column] : CurrentColumn;
            if (editColumn != null)
                CurrentCell = new DataGridCellInfo(SelectedItem, editColumn);
            BeginEdit();
        }

        /// <summary>
        /// Every solution row, in table order, as a one-frequency range (Hz) named after the
        /// solution; Selected tells whether the row is selected.
        /// </summary>
        public List<RangeFreq> GetAllSolutions()
        {
            return Items.OfType<SolutionViewModel>()
                .Select(x => new RangeFreq(x.Solution.Name, x.Solution.Frequency, x.Solution.Frequency, 0, x.IsSelected)).ToList();
        }

        /// <summary>
        /// A channel memory (ChMem.GROUP_NUM groups of ChMem.CH_NUM channels) whose group indGroup
        /// holds the solutions in table order, one a channel, flagged inside_hidden/inside_locked.
        /// The group's other channels are flagged outside_hidden/outside_locked and, with
        /// expandlastfreq, take the last solution's frequency. E.g. 3 solutions: channels 0-2 hold
        /// them, channels 3-59 stay empty (or repeat the third).
        /// </summary>
        public ChMem CreateGroupFromIntermodulation(int indGroup, bool expandlastfreq = false, bool inside_hidden = false, bool inside_locked = true, bool outside_hidden = true, bool outside_locked = true)
        {
            ChMem chMem = new ChMem(ChMem.GROUP_NUM, ChMem.CH_NUM);
            List<RangeFreq> solutions = GetAllSolutions();
            ChMem.Group group = chMem.Groups[indGroup];
            for (int ch = 0; ch < group.Channels.Count; ch++)
            {
                bool inside = ch < solutions.Count;
                if (inside || (expandlastfreq && solutions.Count > 0))
                    group.Channels[ch].Freq = (int)solutions[Math.Min(ch, solutions.Count - 1)].StartFreq;
                group.Channels[ch].IsHidden = inside ? inside_hidden : outside_hidden;
                group.Channels[ch].IsLocked = inside ? inside_locked : outside_locked;
            }
            return chMem;
        }

        /// <summary>
        /// Asks for a frequency file and writes the solutions into group (as
        /// CreateGroupFromIntermodulation builds it) with the given name and description; a .xwdf
        /// file is written as XML, a .wdf one as WDF.
        /// </summary>
        public void WriteIntermodulationToFile(int group, bool inside_hidden, bool inside_locked, bool outside_hidden, bool outside_locked, string Name, string Description)
        {
            ChMem chMem = CreateGroupFromIntermodulation(group, false, inside_hidden, inside_locked, outside_hidden, outside_locked);
            chMem.Groups[group].Name = Name;
            chMem.Groups[group].Descr = Description;
            System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog { Filter = "Frequency file (*.wdf)|*.wdf|Frequency file (*.xwdf)|*.xwdf" };
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                chMem.SaveToWDF(dlg.FileName);
        }
    }
}
