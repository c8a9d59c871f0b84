/*
 * Saves and loads a coordination setup as a versioned XML document, reading from and writing to
 * the main intermodulation view model. Saving runs on a background task and builds Header, Scan,
 * Ranges and Settings elements straight from the view model, then writes the file. Loading parses
 * the file on a background task into a fresh InterModulationData and private fields: scan points,
 * working range, TV channel flags, user ranges, and imposed and avoided frequencies.
 * ApplyLoadedData then copies those onto the view model on the UI dispatcher, with short pauses
 * between groups. File names change only after a save or load has gone through, and two instances
 * compare equal when their full paths match ignoring case.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Abt.Controls.SciChart.Model.DataSeries;
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Brarolio.Core.Data;
using Norberio.Common.Data.Extensions;
using Wpf_SelvaVio.Intermodulation.ViewModels;
using Application = System.Windows.Application;
using Wpf_SelvaVio.Frequency_Tool;

#endregion // Using Directives

namespace Wpf_SelvaVio.Intermodulation
{
	/// <summary>
	/// The class is also its own IEqualityComparer, so a collection can tell whether the same file
	/// path is already open, whatever the letter case.
	/// </summary>
	public class CoordinationFile : ReactiveObject, System.Collections.Generic.IEqualityComparer<CoordinationFile>
	{
		#region ReactiveObjectProperties

		/// <summary>
		/// Stays null until the first successful save or load, because Reset does not touch it;
		/// GetHashCode returns 0 in that case.
		/// </summary>
		[Reactive]
		public string FullPathFileName { get; private set; }

		/// <summary>
		/// Holds only the name part taken from FileInfo.Name, for example "site.xwff" for a full
		/// path ending in that name; it is empty after construction.
		/// </summary>
		[Reactive]
		public string FileName { get; private set; }

		#endregion // ReactiveObjectProperties

		/// <summary>
		/// The same view model is the source of every saved value and the target of every loaded
		/// one.
		/// </summary>
		private IntermodulationMainWndViewModel _intermodulationMainWndViewModel;

        /// <summary>
        /// Staging copy filled by the Load* methods. It is replaced by a new instance at the start
        /// of each load and set to null when loading fails.
        /// </summary>
        private IInterModulationData _fileCoordinationData;
		/// <summary>
		/// Scan points read from the file, with X in MHz and Y in dBuV. It is cleared at the start
		/// of each LoadScan and handed out only through GetScanData.
		/// </summary>
		private Abt.Controls.SciChart.Model.DataSeries.XyDataSeries<double, double> _scanData = new Abt.Controls.SciChart.Model.DataSeries.XyDataSeries<double, double>();
		/// <summary>
		/// Comes from the Name attribute of the Data element, and is only read when the file says a
		/// scan was loaded.
		/// </summary>
		private string _scanName;

		/// <summary>
		/// Working range bounds exactly as read from the Working element; ApplyLoadedData writes
		/// them to WorkingRangeMinimum and WorkingRangeMaximum.
		/// </summary>
		private double _workRangeMin;
		private double _workRangeMax;
        
        /// <summary>
        /// Pairs of a TV channel name and its Allowed flag; ApplyLoadedData matches each name
        /// against a channel's TvChannel.Label.
        /// </summary>
        private List<Tuple<string, bool>> _tvChannels;
		/// <summary>
		/// User ranges read from Allowed and Denied, already converted to MHz, waiting to be passed
		/// to UpdateUserRanges.
		/// </summary>
		private List<RangeFreq> _userAllowedRanges;
		private List<RangeFreq> _userDeniedRanges;
		/// <summary>
		/// Imposed and avoided frequencies in kHz, rebuilt on every load.
		/// </summary>
		private List<FrequencyViewModel> _imposedSolution;
		private List<FrequencyViewModel> _avoidedSolution;
        

		//-------------------------------------------------------------------------

		private class XML_TAGS
		{
			/// <summary>
			/// These strings are the element and attribute names of the file format, and the loader
			/// reads with the same constants. Changing a value means files written before can no
			/// longer be read for that part.
			/// </summary>
			public const string ROOT = "CoordinationFile";
			public const string VERSION = "Version";
			public const string HEADER = "Header";
			public const string AUTHOR = "Author";
			public const string PLACE = "Place";
			public const string NOTES = "NOTES";
			public const string SCAN = "Scan";
			public const string SCAN_LOADED = "IsLoaded";
			public const string FREQ_UNIT = "FreqUnit";
 			public const string DATA = "Data";
			public const string VIEW = "View";
			public const string POINT = "Point";
			public const string UNIT = "Unit";
			public const string X = "X";
			public const string Y = "Y";
			/// <summary>
			/// RANGE is used both for the view range inside Scan/View and for each user range under
			/// Allowed and Denied.
			/// </summary>
			public const string RANGE = "Range";
			public const string MIN = "Min";
			public const string MAX = "Max";
			public const string THRESHOLD = "Threshold";
			public const string RANGES = "Ranges";
			public const string WORKING = "Working";
			public const string REGION = "Region";
			public const string TRANSMITTER = "Transmitter";
			public const string BAND = "Band";
			public const string TV_CHANNELS = "TvChannels";
			public const string CHANNEL = "Channel";
			public const string NAME = "Name";
			/// <summary>
			/// ALLOWED is an attribute on each TV Channel and also the element that holds the
			/// allowed user ranges.
			/// </summary>
			public const string ALLOWED = "Allowed";
			public const string USER_RANGES = "UserRanges";
			public const string DENIED = "Denied";
			public const string SETTINGS = "Settings";
			public const string DEVICE_PROFILE = "DeviceProfile";
			public const string DEVICE_TYPE = "DeviceType";
			public const string MODULATION = "Modulation";
			public const string SOLUTIONS = "Solutions";
			public const string IMPOSED = "Imposed";
			public const string AVOIDED = "Avoided";
			public const string FREQ = "FREQ";
			public const string PROT_LEVEL = "ProtectionLevel";
			public const string CUSTOM_PROT_LEVELS = "CustomProtectionLevels";
			public const string TX_CH_SPACE = "TxChannelSpacing";
			public const string TX2_3ORD = "TX2_3Order";
			public const string TX3_3ORD = "TX3_3Order";
			public const string FORBIDDEN_AREA = "ForbiddenArea";
			public const string AVOID_CARRIER = "AvoidCarrier";
			public const string TV_INTERGAP_BW = "TvIntergapBw";
			public const string DESIRED_SOL = "DesiredSolutions";
			public const string DEVICES = "Devices";
			public const string SPARE_SOL = "SpareSolutions";
			public const string FREQ_LAYOUT = "FreqLayout";
			public const string FREQ_STEP = "FreqStep";
            public const string TV_INTERGAP = "TvIntergap";
        }

		//-------------------------------------------------------------------------
		// CONST

		public const string EXTENSION = "xwff";

		// Versions
		private const int VERSION = 1;


		//-------------------------------------------------------------------------

		public CoordinationFile(IntermodulationMainWndViewModel intermodulationMainWndViewModel)
		{
			// The view model is kept for the whole lifetime of the instance; every save and load
			// goes through it.
			_intermodulationMainWndViewModel = intermodulationMainWndViewModel;

			// Starts with an empty file name and no staged data.
			Reset();
		}
		
		/// <summary>
		/// Clears only FileName and the staged data; FullPathFileName and the scan series are left
		/// as they are.
		/// </summary>
		private void Reset()
		{
			FileName = string.Empty;

            _fileCoordinationData = null;
        }

		//-------------------------------------------------------------------------
		#region SAVE
		
		public Task SaveAsync(string fname, string scanDataName)
		{
			// The whole document is built and written inside Task.Run, so the view model is read
			// from a thread-pool thread while the caller awaits the returned task.
			var task = Task.Run(() =>
			{
				try
				{
					// A fresh document is built each time, so nothing from an earlier save or load
					// is carried over.
					var doc = new XDocument();
					var root = new XElement(XML_TAGS.ROOT);
					doc.Add(root);

					// The root carries Version = 1. LoadAsync rejects any file whose Version
					// differs from this constant.
					root.Add(new XAttribute(XML_TAGS.VERSION, VERSION));


                    // Sections are written in this order: header, scan, ranges, settings. Each
                    // helper appends its own element to the root.
                    SaveHeader(root);
                    SaveScan(root, scanDataName);
                    SaveRanges(root);
                    SaveSettings(root);
                    
					// XDocument.Save creates the file, or overwrites it if it already exists.
					doc.Save(fname);
					// The names are set only after doc.Save succeeds. Any failure leaves them
					// unchanged and faults the returned task.
					FileName = new FileInfo(fname).Name;
					FullPathFileName = fname;
				}
				catch (System.Exception e)
				{
					// Any failure is wrapped with the original as the inner exception, which
					// faults the returned task.
					throw new Exception("Error occurred saving coordination file.", e);
				}
				
				return;
			});

			return task;
		}

        private void SaveHeader(XElement root)
        {
            var xHeader = new XElement(XML_TAGS.HEADER);
            // Author, place and notes are stored as element text; a null value gives an empty
            // element.
            xHeader.Add(new XElement(XML_TAGS.AUTHOR, _intermodulationMainWndViewModel.Data.CoordinationHeader.Author));
            xHeader.Add(new XElement(XML_TAGS.PLACE, _intermodulationMainWndViewModel.Data.CoordinationHeader.Place));
            xHeader.Add(new XElement(XML_TAGS.NOTES, _intermodulationMainWndViewModel.Data.CoordinationHeader.Notes));
            root.Add(xHeader);
        }

        private void SaveScan(XElement root, string scanDataName)
        {
            var xScan = new XElement(XML_TAGS.SCAN);
            // IsLoaded records whether point data follows. LoadScan reads the Data element only
            // when this is true.
            xScan.Add(new XAttribute(XML_TAGS.SCAN_LOADED, _intermodulationMainWndViewModel.IsScanValid));
            // Scan X values are tagged as MHz. LoadScan converts them with DataToMHz using this
            // unit.
            xScan.Add(new XAttribute(XML_TAGS.FREQ_UNIT, "MHz"));


            var xView = new XElement(XML_TAGS.VIEW);
            // The threshold is written in whichever unit is on display, and the Unit attribute
            // records that unit so the load can rebuild it with SetExclusionThreshold(value,
            // unit).
            xView.Add(new XAttribute(XML_TAGS.UNIT, _intermodulationMainWndViewModel.Data.ScanYAxis));
            xView.Add(new XAttribute(XML_TAGS.THRESHOLD,
                (_intermodulationMainWndViewModel.Data.ScanYAxis == ScanYAxis.dBuV)
                    ? _intermodulationMainWndViewModel.Data.GetExclusionThreshold_dBuV()
                    : _intermodulationMainWndViewModel.Data.GetExclusionThreshold_dBm()));
            xScan.Add(xView);

           
            // The displayed frequency window is stored under View as a Range with Min and Max.
            var xRange = new XElement(XML_TAGS.RANGE);
            xRange.Add(new XAttribute(XML_TAGS.MIN, _intermodulationMainWndViewModel.Data.ViewMinFreq));
            xRange.Add(new XAttribute(XML_TAGS.MAX, _intermodulationMainWndViewModel.Data.ViewMaxFreq));
            xView.Add(xRange);

            

            // With no valid scan, only the view settings are written and no Data element appears.
            if (_intermodulationMainWndViewModel.IsScanValid)
            {
                var xData = new XElement(XML_TAGS.DATA);
                string realScanDataName = scanDataName;
                // A case-insensitive "COORDINATION:" prefix is removed before saving, so
                // "Coordination: Hall B" is stored as "Hall B".
                if (realScanDataName.IndexOf("COORDINATION:", 0, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    realScanDataName = realScanDataName.Remove(0, "COORDINATION:".Length).TrimStart();
                }
                xData.Add(new XAttribute(XML_TAGS.NAME, realScanDataName));
                // Raw points are always labelled dBuV; the loader converts Y only when this
                // attribute says dBm.
                xData.Add(new XAttribute(XML_TAGS.UNIT, "dBuV"));

                // One Point per sample of RawScanData, in its own order, with X and Y taken from
                // the same index.
                for (int i = 0; i < _intermodulationMainWndViewModel.ChartManager.RawScanData.Count; i++)
                {
                    var xPoint = new XElement(XML_TAGS.POINT);
                    xPoint.Add(new XAttribute(XML_TAGS.X, _intermodulationMainWndViewModel.ChartManager.RawScanData.XValues[i]));
                    xPoint.Add(new XAttribute(XML_TAGS.Y, _intermodulationMainWndViewModel.ChartManager.RawScanData.YValues[i]));
                    xData.Add(xPoint);
                }

                xScan.Add(xData);
            }
            
            root.Add(xScan);
        }

        private void SaveRanges(XElement root)
        {
            // The working range goes under Working and is tagged MHz.
            var xRanges = new XElement(XML_TAGS.RANGES);
            var xWorking = new XElement(XML_TAGS.WORKING);
            xWorking.Add(new XAttribute(XML_TAGS.FREQ_UNIT, "MHz"));
            xWorking.Add(new XAttribute(XML_TAGS.MIN, _intermodulationMainWndViewModel.WorkingRangeMinimum));
            xWorking.Add(new XAttribute(XML_TAGS.MAX, _intermodulationMainWndViewModel.WorkingRangeMaximum));
            xRanges.Add(xWorking);
            // Region, transmitter and band are written as the text form of each value. The load
            // matches the transmitter and band text against each item's Name, so that text must
            // equal the Name.
            xRanges.Add(new XElement(XML_TAGS.REGION, _intermodulationMainWndViewModel.Data.SelectedRegion));
            xRanges.Add(new XElement(XML_TAGS.TRANSMITTER, _intermodulationMainWndViewModel.Data.SelectedTxDevice));
            xRanges.Add(new XElement(XML_TAGS.BAND, _intermodulationMainWndViewModel.Data.SelectedTxDeviceBand));

            var xTvChannels = new XElement(XML_TAGS.TV_CHANNELS);
            xTvChannels.Add(new XAttribute(XML_TAGS.FREQ_UNIT, "MHz"));
            // Each TV channel stores its name, bounds and Allowed flag. The load keeps only Name
            // and Allowed; Min and Max are written but not read back.
            foreach (var tvCh in _intermodulationMainWndViewModel.SolutionRangeManager.TvChannels.Items)
            {
                var xChannel = new XElement(XML_TAGS.CHANNEL);
                xChannel.Add(new XAttribute(XML_TAGS.NAME, tvCh.Range.Name));
                xChannel.Add(new XAttribute(XML_TAGS.MIN, tvCh.Range.StartFreq));
                xChannel.Add(new XAttribute(XML_TAGS.MAX, tvCh.Range.StopFreq));
                xChannel.Add(new XAttribute(XML_TAGS.ALLOWED, tvCh.IsSelected));
                xTvChannels.Add(xChannel);
            }
            xRanges.Add(xTvChannels);

            // User ranges share one MHz unit attribute; allowed ranges go under Allowed and
            // AvoidedUserRanges go under Denied.
            var xUserRanges = new XElement(XML_TAGS.USER_RANGES);
            xUserRanges.Add(new XAttribute(XML_TAGS.FREQ_UNIT, "MHz"));
            var xAllowed = new XElement(XML_TAGS.ALLOWED);
            var xDenied = new XElement(XML_TAGS.DENIED);

            foreach (var rng in _intermodulationMainWndViewModel.SolutionRangeManager.AllowedUserRanges.Items)
            {
                var xRange = new XElement(XML_TAGS.RANGE);
                xRange.Add(new XAttribute(XML_TAGS.MIN, rng.StartFreq));
                xRange.Add(new XAttribute(XML_TAGS.MAX, rng.StopFreq));
                xAllowed.Add(xRange);
            }
            xUserRanges.Add(xAllowed);
            foreach (var rng in _intermodulationMainWndViewModel.SolutionRangeManager.AvoidedUserRanges.Items)
            {
                var xRange = new XElement(XML_TAGS.RANGE);
                xRange.Add(new XAttribute(XML_TAGS.MIN, rng.StartFreq));
                xRange.Add(new XAttribute(XML_TAGS.MAX, rng.StopFreq));
                xDenied.Add(xRange);
            }
            xUserRanges.Add(xDenied);
            xRanges.Add(xUserRanges);

            root.Add(xRanges);
        }

        private void SaveSettings(XElement root)
        {
            var xSettings = new XElement(XML_TAGS.SETTINGS);
            // DeviceProfile holds DeviceConstraint; LoadSettings reads it back with STANDARD as
            // the fallback.
            xSettings.Add(new XElement(XML_TAGS.DEVICE_PROFILE, _intermodulationMainWndViewModel.Data.DeviceConstraint));
            // Device type and modulation are saved by Name, and the load looks them up again by
            // that Name.
            xSettings.Add(new XElement(XML_TAGS.DEVICE_TYPE, _intermodulationMainWndViewModel.Data.SelectedDeviceType.Name));
            xSettings.Add(new XElement(XML_TAGS.MODULATION, _intermodulationMainWndViewModel.Data.ChannelModulation.Name));
            var xSolutions = new XElement(XML_TAGS.SOLUTIONS);
            // Imposed and avoided frequencies are tagged KHz, and each FREQ element holds one
            // FrequencyKHz value.
            xSolutions.Add(new XAttribute(XML_TAGS.FREQ_UNIT, "KHz"));
            var xImposed = new XElement(XML_TAGS.IMPOSED);
            foreach (var freq in _intermodulationMainWndViewModel.ImposedFrequencies)
            {
                xImposed.Add(new XElement(XML_TAGS.FREQ, freq.FrequencyKHz));
            }
            xSolutions.Add(xImposed);
            var xAvoided = new XElement(XML_TAGS.AVOIDED);
            foreach (var freq in _intermodulationMainWndViewModel.AvoidedFrequencies)
            {
                xAvoided.Add(new XElement(XML_TAGS.FREQ, freq.FrequencyKHz));
            }
            xSolutions.Add(xAvoided);
            xSettings.Add(xSolutions);
            
            // ProtectionLevel repeats the DeviceConstraint value; the load reads that value only
            // from DeviceProfile.
            xSettings.Add(new XElement(XML_TAGS.PROT_LEVEL, _intermodulationMainWndViewModel.Data.DeviceConstraint));
            var xCustomProtLevels = new XElement(XML_TAGS.CUSTOM_PROT_LEVELS);
            // The six custom levels share this KHz tag, and the load converts each one through
            // DataToKHz with it.
            xCustomProtLevels.Add(new XAttribute(XML_TAGS.FREQ_UNIT, "KHz"));
            xCustomProtLevels.Add(new XElement(XML_TAGS.TX_CH_SPACE, _intermodulationMainWndViewModel.Data.CustomProtectionLevelData.ChannelsSpacing));
            xCustomProtLevels.Add(new XElement(XML_TAGS.TX2_3ORD, _intermodulationMainWndViewModel.Data.CustomProtectionLevelData.Tx2Intermodulation));
            xCustomProtLevels.Add(new XElement(XML_TAGS.TX3_3ORD, _intermodulationMainWndViewModel.Data.CustomProtectionLevelData.Tx3Intermodulation));
            xCustomProtLevels.Add(new XElement(XML_TAGS.FORBIDDEN_AREA, _intermodulationMainWndViewModel.Data.CustomProtectionLevelData.ForbiddenArea));
            xCustomProtLevels.Add(new XElement(XML_TAGS.AVOID_CARRIER, _intermodulationMainWndViewModel.Data.CustomProtectionLevelData.AvoidCarrier));
            xCustomProtLevels.Add(new XElement(XML_TAGS.TV_INTERGAP_BW, _intermodulationMainWndViewModel.Data.CustomProtectionLevelData.TvIntergapBw));
            xSettings.Add(xCustomProtLevels);

            // These values are stored as plain element text; the load parses the three counts with
            // int.Parse and the layout with ToEnum.
            xSettings.Add(new XElement(XML_TAGS.DESIRED_SOL, _intermodulationMainWndViewModel.Data.DesiredSolutions));
            xSettings.Add(new XElement(XML_TAGS.DEVICES, _intermodulationMainWndViewModel.Data.NumberOfMcr54));
            xSettings.Add(new XElement(XML_TAGS.SPARE_SOL, _intermodulationMainWndViewModel.Data.SpareSolutions));
            xSettings.Add(new XElement(XML_TAGS.FREQ_LAYOUT, _intermodulationMainWndViewModel.Data.FrequencyLayout));
            // The step is stored in kHz, with its fraction: 0.0125 MHz is written as 12.5.
            var xFreqStep = new XElement(XML_TAGS.FREQ_STEP, Math.Round(_intermodulationMainWndViewModel.Data.FrequencyStepSelection.Value * 1000.0, 3));
            xFreqStep.Add(new XAttribute(XML_TAGS.FREQ_UNIT, "KHz"));

            xSettings.Add(xFreqStep);
            // The TV intergap choice is stored as text; the load reads it back with No as the
            // fallback.
            xSettings.Add(new XElement(XML_TAGS.TV_INTERGAP, _intermodulationMainWndViewModel.Data.DigitalTvIntergap));

            root.Add(xSettings);
        }
        
		#endregion // SAVE

		//-------------------------------------------------------------------------
		#region LOAD

		public Task LoadAsync(string fname)
		{
			// Task.Run with an async lambda returns a task that finishes only when the inner work,
			// including ApplyLoadedData, has finished.
			var task = Task.Run(async () =>
			{
				try
				{
					// A missing file or malformed XML throws here and reaches the catch below.
					var doc = XDocument.Load(fname);
					var root = doc.Element(XML_TAGS.ROOT);
					// A document whose root is not CoordinationFile loads nothing and raises no
					// error, and the file names stay unchanged.
					if (root != null)
					{
						// A missing Version attribute reads as 0 and is rejected; text that is not
						// an integer throws during the cast.
						var version = (int?)root.Attribute(XML_TAGS.VERSION) ?? 0;
                        
                        // Only the exact version this class writes is accepted; any other number
                        // throws, and the message names that number.
                        if (version == VERSION)
						{
							await LoadAsync(root, version);
						}
						else
						{
							throw new System.Exception(
								string.Format("File content data version '{0}' not supported.", version));
						}

						// Names are set only after the data has been applied to the view model.
						FileName = new FileInfo(fname).Name;
						FullPathFileName = fname;
					}
				}
				catch (Exception e)
				{
					// The staged data is dropped, but values that ApplyLoadedData had already
					// written to the view model stay as they are.
					_fileCoordinationData = null;
					throw new Exception("Error occurred loading coordination file.", e);
				}

				return;
			});

			return task;
		}
		
		private async Task LoadAsync(XElement root, int version)
		{
            try
			{
                // A new staging instance is used so values from an earlier load cannot leak in;
                // anything the file leaves out keeps this instance's defaults.
                _fileCoordinationData = new InterModulationData();
                
                // The four parsers fill only staging fields and never touch the view model. The
                // view model changes only in ApplyLoadedData, after all parsing has succeeded.
                LoadHeader(root, version);
                LoadScan(root, version);
                LoadRanges(root, version);
                LoadSettings(root, version);

                await ApplyLoadedData();
                	
            }
			catch (Exception e)
			{
				throw e;
			}

			return;
		}

        /// <summary>
        /// Each Load* method acts only for version 1; for any other version it leaves the staging
        /// values untouched.
        /// </summary>
        private void LoadHeader(XElement root, int version)
        {
            if (version == 1)
			{
				// A file without a Header keeps the staging data's header defaults.
				var xHeader = root.GetElement(XML_TAGS.HEADER);
				if (xHeader != null)
				{
                    _fileCoordinationData.CoordinationHeader.Author = xHeader.GetElement(XML_TAGS.AUTHOR).Value;
                    _fileCoordinationData.CoordinationHeader.Place = xHeader.GetElement(XML_TAGS.PLACE).Value;
                    _fileCoordinationData.CoordinationHeader.Notes = xHeader.GetElement(XML_TAGS.NOTES).Value;
				}
			}
		}

        /// <summary>
        /// Reads the scan's view unit, exclusion threshold and, when IsLoaded is true, every point
        /// into _scanData.
        /// </summary>
        private void LoadScan(XElement root, int version)
        {
            if (version == 1)
            {
                var xScan = root.GetElement(XML_TAGS.SCAN);
                if (xScan != null)
                {
                    bool scanLoaded = false;
                    xScan.GetAttribute(XML_TAGS.SCAN_LOADED, ref scanLoaded);

                    string scanFreqUnit = "";
                    xScan.GetAttribute(XML_TAGS.FREQ_UNIT, ref scanFreqUnit);

                    
                    var xView = xScan.GetElement(XML_TAGS.VIEW);
                    ScanYAxis unit = ScanYAxis.dBuV;
                    var valU = "";
                    xView.GetAttribute(XML_TAGS.UNIT, ref valU);
                    // The Unit text is turned into a ScanYAxis, with dBuV passed as the fallback.
                    unit = valU.ToEnum(ScanYAxis.dBuV);
                    _fileCoordinationData.ScanYAxis = unit;
                    
                    int exclusionThreshold = 0;
                    xView.GetAttribute(XML_TAGS.THRESHOLD, ref exclusionThreshold);
                    // The threshold is stored together with its unit, because the file holds it in
                    // whichever unit the view had when it was saved.
                    _fileCoordinationData.SetExclusionThreshold(exclusionThreshold, unit);
                    
                    // Clearing first means a file without scan data leaves the series empty
                    // instead of keeping points from the previous load.
                    _scanData.Clear();
                    if (scanLoaded)
                    {
                        var xData = xScan.GetElement(XML_TAGS.DATA);
                        xData.GetAttribute(XML_TAGS.NAME, ref _scanName);
                        ScanYAxis dataYAxis = ScanYAxis.dBuV;
                        var valDU = "";
                        xData.GetAttribute(XML_TAGS.UNIT, ref valDU);
                        dataYAxis = valDU.ToEnum(ScanYAxis.dBuV);

                        foreach (var xPoint in xData.Elements(XML_TAGS.POINT))
                        {
                            double x = 0;
                            double y = 0;
                            xPoint.GetAttribute(XML_TAGS.X, ref x);
                            xPoint.GetAttribute(XML_TAGS.Y, ref y);
                            // Y values are turned into dBuV when the Data unit is dBm, so
                            // _scanData always holds dBuV.
                            if (dataYAxis == ScanYAxis.dBm)
                            {
                                y = InterModulationData.dBm2dBuV(y);
                            }
                            // X goes through DataToMHz with the Scan FreqUnit; with "MHz", as Save
                            // writes, X = 470.5 stays 470.5.
                            _scanData.Append(DataToMHz(x, scanFreqUnit), y);
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// Reads the working range, region, transmitter, band, TV channel flags and user ranges.
        /// </summary>
        private void LoadRanges(XElement root, int version)
        {
            if (version == 1)
            {
                var xRanges = root.GetElement(XML_TAGS.RANGES);
                var xWorking = xRanges.GetElement(XML_TAGS.WORKING);
                var mmFreqUnit = "";
                xWorking.GetAttribute(XML_TAGS.FREQ_UNIT, ref mmFreqUnit);
                xWorking.GetAttribute(XML_TAGS.MIN, ref _workRangeMin);
                xWorking.GetAttribute(XML_TAGS.MAX, ref _workRangeMax);

                var xRegion = xRanges.GetElement(XML_TAGS.REGION).Value;
                // The region text is turned into a Region, with Europe as the fallback.
                _fileCoordinationData.SelectedRegion = xRegion.ToEnum(Region.Europe);

                string strTransmitter = xRanges.GetElement(XML_TAGS.TRANSMITTER).Value;
                // The transmitter is looked up by Name in the staging data's list. An unknown name
                // leaves it null, and ApplyLoadedData then fails when it reads that Name.
                _fileCoordinationData.SelectedTxDevice = _fileCoordinationData.TxBandDevices.FirstOrDefault(x => x.Name == strTransmitter);                

                var strBand = xRanges.GetElement(XML_TAGS.BAND).Value;
                _fileCoordinationData.SelectedTxDeviceBand = _fileCoordinationData.TxDeviceBands.FirstOrDefault(x => x.Name == strBand);

                var xTvChannels = xRanges.GetElement(XML_TAGS.TV_CHANNELS);
                var freqUnit = "";
                xTvChannels.GetAttribute(XML_TAGS.FREQ_UNIT, ref freqUnit);
                _tvChannels = new List<Tuple<string, bool>>();
                foreach (var xChannel in xTvChannels.Elements(XML_TAGS.CHANNEL))
                {
                    string name = "";
                    xChannel.GetAttribute(XML_TAGS.NAME, ref name);
                    // The flag starts as true before the Allowed attribute is read.
                    bool isSelected = true;
                    xChannel.GetAttribute(XML_TAGS.ALLOWED, ref isSelected);
                    _tvChannels.Add(new Tuple<string, bool>(name, isSelected));
                }

                var xUserRanges = xRanges.GetElement(XML_TAGS.USER_RANGES);
                freqUnit = "";
                xUserRanges.GetAttribute(XML_TAGS.FREQ_UNIT, ref freqUnit);
                var xAllowed = xUserRanges.GetElement(XML_TAGS.ALLOWED);
                var xDenied = xUserRanges.GetElement(XML_TAGS.DENIED);

                // Each range is converted to MHz with the UserRanges unit, and gets an empty name,
                // 0 and false for the remaining arguments. With "MHz", Min 470 and Max 478 stay
                // 470 and 478.
                _userAllowedRanges = new List<RangeFreq>();
                foreach (var xRange in xAllowed.Elements(XML_TAGS.RANGE))
                {
                    double min = 0;
                    xRange.GetAttribute(XML_TAGS.MIN, ref min);
                    min = DataToMHz(min, freqUnit);
                    double max = 0;
                    xRange.GetAttribute(XML_TAGS.MAX, ref max);
                    max = DataToMHz(max, freqUnit);
                    _userAllowedRanges.Add(new RangeFreq("", min, max, 0, false));
                }
                _userDeniedRanges = new List<RangeFreq>();
                foreach (var xRange in xDenied.Elements(XML_TAGS.RANGE))
                {
                    double min = 0;
                    xRange.GetAttribute(XML_TAGS.MIN, ref min);
                    min = DataToMHz(min, freqUnit);
                    double max = 0;
                    xRange.GetAttribute(XML_TAGS.MAX, ref max);
                    max = DataToMHz(max, freqUnit);
                    _userDeniedRanges.Add(new RangeFreq("", min, max, 0, false));
                }
            }
        }

        /// <summary>
        /// Reads the device profile, device type, modulation, solutions, custom protection levels,
        /// counts, layout, frequency step and TV intergap.
        /// </summary>
        private void LoadSettings(XElement root, int version)
        {
            if (version == 1)
            {
                var xSettings = root.GetElement(XML_TAGS.SETTINGS);
                
                _fileCoordinationData.DeviceConstraint = xSettings.GetElement(XML_TAGS.DEVICE_PROFILE).Value.ToEnum(DeviceConstraint.STANDARD);

                var strDeviceType = xSettings.GetElement(XML_TAGS.DEVICE_TYPE).Value;
                // Device type and modulation are matched by Name in the staging lists, and an
                // unmatched name gives null.
                _fileCoordinationData.SelectedDeviceType = _fileCoordinationData.DeviceTypeItems.FirstOrDefault(x => x.Name == strDeviceType);
                
                var strChMod = xSettings.GetElement(XML_TAGS.MODULATION).Value;
                _fileCoordinationData.ChannelModulation = _fileCoordinationData.ChannelModulationItems.FirstOrDefault(x => x.Name == strChMod);

                var xSolutions = xSettings.GetElement(XML_TAGS.SOLUTIONS);
                var freqUnit = "";
                xSolutions.GetAttribute(XML_TAGS.FREQ_UNIT, ref freqUnit);
                var xImposed = xSolutions.GetElement(XML_TAGS.IMPOSED);
                _imposedSolution = new List<FrequencyViewModel>();
                foreach (var xFreq in xImposed.Elements(XML_TAGS.FREQ))
                {
                    // Each value is parsed with double.Parse, converted to kHz and cut to an int.
                    // With unit "KHz", "470025.6" passes through DataToKHz unchanged and becomes
                    // 470025.
                    _imposedSolution.Add(new FrequencyViewModel { FrequencyKHz = (int)DataToKHz(double.Parse(xFreq.Value), freqUnit) });
                }
                var xAvoided = xSolutions.GetElement(XML_TAGS.AVOIDED);
                _avoidedSolution = new List<FrequencyViewModel>();
                foreach (var xFreq in xAvoided.Elements(XML_TAGS.FREQ))
                {
                    _avoidedSolution.Add(new FrequencyViewModel { FrequencyKHz = (int)DataToKHz(double.Parse(xFreq.Value), freqUnit) });
                }

                var xCustomProtLevels = xSettings.GetElement(XML_TAGS.CUSTOM_PROT_LEVELS);
                // freqUnit now takes the CustomProtectionLevels unit for the six values read
                // below.
                xCustomProtLevels.GetAttribute(XML_TAGS.FREQ_UNIT, ref freqUnit);
                _fileCoordinationData.CustomProtectionLevelData.ChannelsSpacing = (int)DataToKHz(double.Parse(xCustomProtLevels.GetElement(XML_TAGS.TX_CH_SPACE).Value), freqUnit);
                _fileCoordinationData.CustomProtectionLevelData.Tx2Intermodulation = (int)DataToKHz(double.Parse(xCustomProtLevels.GetElement(XML_TAGS.TX2_3ORD).Value), freqUnit);
                _fileCoordinationData.CustomProtectionLevelData.Tx3Intermodulation = (int)DataToKHz(double.Parse(xCustomProtLevels.GetElement(XML_TAGS.TX3_3ORD).Value), freqUnit);
                _fileCoordinationData.CustomProtectionLevelData.ForbiddenArea = (int)DataToKHz(double.Parse(xCustomProtLevels.GetElement(XML_TAGS.FORBIDDEN_AREA).Value), freqUnit);
                _fileCoordinationData.CustomProtectionLevelData.AvoidCarrier = (int)DataToKHz(double.Parse(xCustomProtLevels.GetElement(XML_TAGS.AVOID_CARRIER).Value), freqUnit);
                _fileCoordinationData.CustomProtectionLevelData.TvIntergapBw = (int)DataToKHz(double.Parse(xCustomProtLevels.GetElement(XML_TAGS.TV_INTERGAP_BW).Value), freqUnit);

                // int.Parse throws on empty or non-integer text, which fails the whole load.
                _fileCoordinationData.DesiredSolutions = int.Parse(xSettings.GetElement(XML_TAGS.DESIRED_SOL).Value);
                _fileCoordinationData.NumberOfMcr54 = int.Parse(xSettings.GetElement(XML_TAGS.DEVICES).Value);
                _fileCoordinationData.SpareSolutions = int.Parse(xSettings.GetElement(XML_TAGS.SPARE_SOL).Value);
                // The layout text is turned into a FreqLayout, with RF_SORTED as the fallback.
                _fileCoordinationData.FrequencyLayout = xSettings.GetElement(XML_TAGS.FREQ_LAYOUT).Value.ToEnum(Wpf_SelvaVio.Intermodulation.FreqLayout.RF_SORTED);

                // The step is stored in kHz and turned back into MHz before matching, e.g.
                // "25" gives 0.025 and "12.5" gives 0.0125. The match is exact, so a stored step
                // that is not one of FrequencyStepItems gives null.
                _fileCoordinationData.FrequencyStepSelection = _fileCoordinationData.FrequencyStepItems.FirstOrDefault(x => x.Value == ((double)xSettings.GetElement(XML_TAGS.FREQ_STEP)).FreqKHzToMHz(4));

                // The intergap text is turned into a DigitalTvIntergap, with No as the fallback.
                _fileCoordinationData.DigitalTvIntergap = xSettings.GetElement(XML_TAGS.TV_INTERGAP).Value.ToEnum(DigitalTvIntergap.No);
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs the async lambda on the UI thread and returns its Task. Awaiting
        /// that task waits until the whole lambda has finished, including its delays, and each
        /// await inside resumes on the UI thread.
        /// </summary>
        private async Task ApplyLoadedData()
        {
            await Application.Current.Dispatcher.Invoke(async () =>
            {
                try
                {
                    // The header is copied field by field into the view model's existing
                    // CoordinationHeader.
                    _intermodulationMainWndViewModel.Data.CoordinationHeader.Author = _fileCoordinationData.CoordinationHeader.Author;
                    _intermodulationMainWndViewModel.Data.CoordinationHeader.Place = _fileCoordinationData.CoordinationHeader.Place;
                    _intermodulationMainWndViewModel.Data.CoordinationHeader.Notes = _fileCoordinationData.CoordinationHeader.Notes;


                    if (_scanData != null)
                    {
                        // The view model gets the parsed series and its name before the view
                        // settings are applied.
                        _intermodulationMainWndViewModel.LoadCoordinationScanData(_scanData, _scanName);
                        
						// Task.Delay(500).Wait() blocks the UI thread for half a second, unlike
						// the awaited delays further down.
						Task.Delay(500).Wait();
                    }
                    else
                    {
                        _intermodulationMainWndViewModel.SelectNoFileScanChartItem(false);
                    }
                                      
					_intermodulationMainWndViewModel.Data.SetExclusionThreshold(_fileCoordinationData.ExclusionThreshold, ScanYAxis.dBuV);
                    _intermodulationMainWndViewModel.Data.ScanYAxis = _fileCoordinationData.ScanYAxis;
                    _intermodulationMainWndViewModel.Data.ViewMinFreq = _fileCoordinationData.ViewMinFreq;
                    _intermodulationMainWndViewModel.Data.ViewMaxFreq = _fileCoordinationData.ViewMaxFreq;
                    // The working range bounds are applied exactly as they were read from the
                    // file.
                    _intermodulationMainWndViewModel.WorkingRangeMinimum = _workRangeMin;
                    _intermodulationMainWndViewModel.WorkingRangeMaximum = _workRangeMax;

                    
                    // The region is set first. The transmitter and band are then found by Name in
                    // the view model's own lists, because the staged objects come from the staging
                    // instance's lists.
                    _intermodulationMainWndViewModel.Data.SelectedRegion = _fileCoordinationData.SelectedRegion;
                    await Task.Delay(200);
                    // If the staged transmitter is null, reading its Name throws here and the load
                    // fails with the wrapped exception below.
                    _intermodulationMainWndViewModel.Data.SelectedTxDevice = _intermodulationMainWndViewModel.Data.TxBandDevices.FirstOrDefault(x => x.Name == _fileCoordinationData.SelectedTxDevice.Name);
                    
                    // The band is applied only when the staged band has a non-empty name.
                    if (!string.IsNullOrEmpty(_fileCoordinationData.SelectedTxDeviceBand.Name))
                    {
                        _intermodulationMainWndViewModel.Data.SelectedTxDeviceBand = _intermodulationMainWndViewModel.Data.TxDeviceBands.FirstOrDefault(x => x.Name == _fileCoordinationData.SelectedTxDeviceBand.Name);
                    }

                    // Each stored name is matched against TvChannel.Label; names with no matching
                    // channel are skipped, and channels not in the file keep their current flag.
                    foreach (var tvCh in _tvChannels)
                    {
                        var tvChVM = _intermodulationMainWndViewModel.SolutionRangeManager.TvChannels.Items.FirstOrDefault(x => x.TvChannel.Label == tvCh.Item1);
                        if (tvChVM != null)
                        {
                            tvChVM.IsSelected = tvCh.Item2;
                        }
                    }
                    await Task.Delay(200);
                    // Allowed and avoided user ranges are replaced in one call, using fresh lists
                    // built from the staged ones.
                    _intermodulationMainWndViewModel.SolutionRangeManager.UpdateUserRanges(new UserRangesData() { AllowedRanges = _userAllowedRanges.ToList(), AvoidedRanges = _userDeniedRanges.ToList() });
                    await Task.Delay(200);

                    _intermodulationMainWndViewModel.Data.DeviceConstraint = _fileCoordinationData.DeviceConstraint;
                    _intermodulationMainWndViewModel.Data.SelectedDeviceType = _intermodulationMainWndViewModel.Data.DeviceTypeItems.FirstOrDefault(x => x.Name == _fileCoordinationData.SelectedDeviceType.Name);
                    _intermodulationMainWndViewModel.Data.ChannelModulation = _intermodulationMainWndViewModel.Data.ChannelModulationItems.FirstOrDefault(x => x.Name == _fileCoordinationData.ChannelModulation.Name);

                    // The screen lists take the loaded ones, which also go to the chart manager.
                    _intermodulationMainWndViewModel.ImposedFrequencies.Clear();
                    // After both screen lists are cleared, they are refilled with the staged
                    // FrequencyViewModel objects, and the same lists are passed to the chart
                    // manager.
                    _intermodulationMainWndViewModel.AvoidedFrequencies.Clear();
                    foreach (var frequency in _imposedSolution)
                        _intermodulationMainWndViewModel.ImposedFrequencies.Add(frequency);
                    foreach (var frequency in _avoidedSolution)
                        _intermodulationMainWndViewModel.AvoidedFrequencies.Add(frequency);
                    _intermodulationMainWndViewModel.ChartManager.UpdatedImposedAvoidedFrequencies(_imposedSolution, _avoidedSolution);

                    await Task.Delay(200);
                    _intermodulationMainWndViewModel.Data.DeviceConstraint = _fileCoordinationData.DeviceConstraint;

                    // The custom protection levels are copied as the kHz integers that
                    // LoadSettings produced.
                    _intermodulationMainWndViewModel.Data.CustomProtectionLevelData.ChannelsSpacing = _fileCoordinationData.CustomProtectionLevelData.ChannelsSpacing;
                    _intermodulationMainWndViewModel.Data.CustomProtectionLevelData.Tx2Intermodulation = _fileCoordinationData.CustomProtectionLevelData.Tx2Intermodulation;
                    _intermodulationMainWndViewModel.Data.CustomProtectionLevelData.Tx3Intermodulation = _fileCoordinationData.CustomProtectionLevelData.Tx3Intermodulation;
                    _intermodulationMainWndViewModel.Data.CustomProtectionLevelData.ForbiddenArea = _fileCoordinationData.CustomProtectionLevelData.ForbiddenArea;
                    _intermodulationMainWndViewModel.Data.CustomProtectionLevelData.AvoidCarrier = _fileCoordinationData.CustomProtectionLevelData.AvoidCarrier;
                    _intermodulationMainWndViewModel.Data.CustomProtectionLevelData.TvIntergapBw = _fileCoordinationData.CustomProtectionLevelData.TvIntergapBw;

                    // The three counts are copied unchanged.
                    _intermodulationMainWndViewModel.Data.DesiredSolutions = _fileCoordinationData.DesiredSolutions;
                    _intermodulationMainWndViewModel.Data.NumberOfMcr54 = _fileCoordinationData.NumberOfMcr54;
                    _intermodulationMainWndViewModel.Data.SpareSolutions = _fileCoordinationData.SpareSolutions;
                    _intermodulationMainWndViewModel.Data.FrequencyLayout = _scanData != null ? Wpf_SelvaVio.Intermodulation.FreqLayout.RF_SORTED : _fileCoordinationData.FrequencyLayout;

                    // The step is matched by Value in the view model's own items; a null staged
                    // step throws here.
                    _intermodulationMainWndViewModel.Data.FrequencyStepSelection = _intermodulationMainWndViewModel.Data.FrequencyStepItems.FirstOrDefault(x => x.Value == _fileCoordinationData.FrequencyStepSelection.Value);

                    _intermodulationMainWndViewModel.Data.DigitalTvIntergap = _fileCoordinationData.DigitalTvIntergap;

                }
                catch (Exception e)
                {
                    // Steps assigned before the failure are not undone, so the view model can be
                    // left partly loaded.
                    throw new Exception("Error occurred applying loaded data.", e);
                }

                return;

            });

        }
 		#endregion // LOAD

        //-------------------------------------------------------------------------

        public Abt.Controls.SciChart.Model.DataSeries.XyDataSeries<double, double> GetScanData()
		{
			// Because of the as-cast, a Clone result of a different type gives null instead of
			// throwing.
			return (_scanData.Clone()) as Abt.Controls.SciChart.Model.DataSeries.XyDataSeries<double, double>;
		}

        //-------------------------------------------------------------------------

        private static double DataToMHz(double value, string unit)
        {
            // The unit is compared in lower case, so "KHz" and "khz" are treated alike. Any unit
            // other than Hz or kHz, including "MHz" and "", returns the value unchanged, and a
            // null unit throws.
            switch (unit.ToLower())
            {
                case "hz":
                    return value.FreqHzToMHz(3);
                case "khz":
                    return value.FreqKHzToMHz(3);
                default:
                    return value;
            }
        }

        private static double DataToKHz(double value, string unit)
        {
            // "KHz", as Save writes it, falls to the default, so 200 stays 200; only "hz" and
            // "mhz" are converted. A null unit throws.
            switch (unit.ToLower())
            {
                case "hz":
                    return value.FreqHzToKHz(3);
                case "mhz":
                    return value.FreqMHzToKHz();
                default:
                    return value;
            }
        }

        //-------------------------------------------------------------------------

        #region Implementation of IEqualityComparer<CoordinationFile>

        public bool Equals(CoordinationFile x, CoordinationFile y)
		{
			// The same instance, or two nulls, count as equal.
			if (ReferenceEquals(x, y))
				return true;
			// One null and one non-null instance are never equal.
			if (x == null || y == null)
				return false;
			// Paths are compared ordinally ignoring case, so two instances with no path yet (both
			// null) also count as equal.
			return string.Equals(x.FullPathFileName, y.FullPathFileName, StringComparison.OrdinalIgnoreCase);
		}

		public int GetHashCode(CoordinationFile obj)
		{
			// A null instance or a null path both hash to 0, which keeps the hash consistent with
			// Equals for unsaved instances.
			if (obj == null || obj.FullPathFileName == null)
				return 0;
			// Hashing uses the same case-insensitive ordinal rule as Equals, so paths that differ
			// only in case get the same hash.
			return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.FullPathFileName);
		}

		#endregion
    }
}
