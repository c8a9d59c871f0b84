/*
 * Builds a flat list of identity rows (label, model, serial, OlBoard value and hardware revision)
 * for a processor's boards. Initialize runs the base initialization, then appends rows in a fixed
 * order: detected input slots, detected output slots, the interconnection if present, the spectrum
 * analyzer when scanning is supported, and finally three rows read directly from processor
 * parameters. BoardInfoViewModel is a row whose values are fixed at construction. The collection
 * is observable, so a bound view receives each row as it is added.
 */
using System.Collections.ObjectModel;
using Norberio.Common.Data;
using SeldeVo.MATF;
using SeldeVo.MATF.Data;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MATF.Settings.ViewModels
{
    /// <summary>
    /// All properties are get-only and set once in the constructor, so a row never raises property
    /// changes after it is created.
    /// </summary>
    public class BoardInfoViewModel : ReactiveUI.ReactiveObject
    {
        public string Name   { get; }
        public string Model  { get; }
        public string Serial { get; }
        public string OlBoard { get; }
        public string HwRev   { get; }
        public BoardInfoViewModel(string name, string model, string serial, string olBoard, string hwRev) 
        {
            Name   = name;
            Model  = model;
            Serial = serial;
            OlBoard = olBoard;
            HwRev = hwRev;
        }
    }

    public class ParamInfoViewModel : MATFViewModelBase
    {
        public ObservableCollection<BoardInfoViewModel> BoardInfoItems { get; } = new ObservableCollection<BoardInfoViewModel>();
        
        
        /// <summary>
        /// Rows are appended without clearing the collection, so a second call adds every row
        /// again.
        /// </summary>
        internal override void Initialize(Proc processor)
        {
            base.Initialize(processor);

            foreach (InputSlot inputSlot in processor.InputSlots)
            {
                // A slot in any other detection state produces no row.
                if (inputSlot.SlotDetectionState == SlotDetectionState.Detected)
                {
                    BoardInfoItems.Add(new BoardInfoViewModel(inputSlot.Label, inputSlot.ID.Model, inputSlot.Serial.Value, inputSlot.OlBoard.Value, Formatter.HwRev(inputSlot.ID)));
                }
            }

            foreach (OutputSlot outputSlot in processor.OutputSlots)
            {
                if (outputSlot.SlotDetectionState == SlotDetectionState.Detected)
                {
                    BoardInfoItems.Add(new BoardInfoViewModel(outputSlot.Label, outputSlot.ID.Model, outputSlot.Serial.Value, outputSlot.OlBoard.Value, Formatter.HwRev(outputSlot.ID)));
                }
            }

            if (processor.InterConnection != null)
            {
                BoardInfoItems.Add(new BoardInfoViewModel(processor.InterConnection.Label, processor.InterConnection.ID.Model, processor.InterConnection.Serial.Value, processor.InterConnection.OlBoard.Value, Formatter.HwRev(processor.InterConnection.ID)));
            }

            // The check is IsScanSupported, not a null check, so SpectrumAnalyzer is read only
            // when scanning is supported.
            if (processor.IsScanSupported)
            {
                BoardInfoItems.Add(new BoardInfoViewModel(processor.SpectrumAnalyzer.Label, processor.SpectrumAnalyzer.ID.Model, processor.SpectrumAnalyzer.Serial.Value, processor.SpectrumAnalyzer.OlBoard.Value, Formatter.HwRev(processor.SpectrumAnalyzer.ID)));
            }

            // Serial stays empty for these rows, and the revision byte is formatted as two
            // uppercase hex digits, e.g. 10 becomes "0A". A parameter of another type makes the
            // cast throw InvalidCastException.
            BoardInfoItems.Add(new BoardInfoViewModel("A2B", "", "", ((StringParameter)processor.Parameters[ParameterId.A2B_SN]).Value, $"{((UInt8Parameter)processor.Parameters[ParameterId.A2B_HW_REV]).Value:X02}"));
            BoardInfoItems.Add(new BoardInfoViewModel("Matrix", "", "", ((StringParameter)processor.Parameters[ParameterId.MAT3XX_SN]).Value, $"{((UInt8Parameter)processor.Parameters[ParameterId.MAT3XX_HW_REV]).Value:X02}"));
            // The model for this row comes from the parent device's ID rather than from a slot.
            BoardInfoItems.Add(new BoardInfoViewModel("Panel", processor.Parent.DeviceID.Model, "", ((StringParameter)processor.Parameters[ParameterId.MB_OL_BOARD]).Value, $"{((UInt8Parameter)processor.Parameters[ParameterId.MB_HW_REV_BOARD]).Value:X02}"));

        }
    }
}
