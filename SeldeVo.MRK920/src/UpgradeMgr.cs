using System;
using System.IO;
using System.Collections.Generic;

using SeldeVo.FwUpgrade;
using Norberio.Common.File;

namespace SeldeVo.MRK920
{
	/// <summary>
	/// Compound upgrade for MRK920 device and components.
	/// </summary>
	public class UpgradeMgr
	{
		public enum Status
		{
			Idle, UpgConc, UpgRx
		}

		// Involved device components.
		private Concentrator _mainProcessor;

		// Inner instance of upgrade file.
		private UpgradeFile _upgFile;

		// Device components for upgrade, and file to be used.
		private List<UpgData> _upgData;
		private int _upgProcIndex;

		#region Public Props

		/// <summary>
		/// Returns flag indicating whether fw upgrade is in progress.
		/// </summary>
		public bool IsRunning { get; private set; }

		/// <summary>
		/// Returns current upgrade status.
		/// </summary>
		public Status UpgradeStatus
		{
			get;
			private set;
		}

		#endregion

		public event ActivityDoneEventHandler Done;

		#region Initialization

		public UpgradeMgr(Concentrator mainProcessor)
		{
			UpgradeStatus = Status.Idle;
			_mainProcessor = mainProcessor;
			_upgData = new List<UpgData>();
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Starts FW upgrade procedure for each FW file in stated upgrade unit.
		/// </summary>
		/// <param name="fname">FW upgrade package file.</param>
		/// <param name="checkVersion">Upgrades only FW files whose version differs from the device version if it is TRUE, performes regular upgrade otherwise.</param>
		public void Upgrade(string fname, bool checkVersion)
		{
			FileInfo fi = new FileInfo(fname);
			if (!fi.Exists) 
				throw new Exception("File '" + fname + "' doesn't exist.");
			// Decode upgrade file for MRK920.
			Pkg pkg = new Pkg();
			pkg.Open(fname, Pkg.OpenMode.Download);
			// Region check runs before any selection, so a package for another region fails
			// without touching the device.
			if (!pkg.Upgrade.Device.Regions.Contains(_mainProcessor.Region))
				throw new Exception("Upgrade package not valid for '" + _mainProcessor.Region + "' type MRK920.");

			_upgData.Clear();
			foreach (Rx rx in _mainProcessor.Receivers)
			{
				foreach (Pkg.UpgradeInfo.FwData fwd in pkg.Upgrade.FW)
				{
					// Only the first band code of each package entry is matched, and the inner
					// break below means each receiver takes at most one file, the first matching
					// entry in package order.
					if (fwd.IsMainProcessor || rx.Band != MRK920.GetBand(fwd.Band[0]))
						continue;
					// Here we have RF processor and file which can be used for upgrade.
					if (!checkVersion)
						_upgData.Add(new UpgData() { Processor = rx, File = fwd.FileName });
					else
						if (_mainProcessor.Parent.ProductVer != null &&
							fwd.Version != null &&
							!_mainProcessor.Parent.ProductVer.Equals(fwd.Version))
							_upgData.Add(new UpgData() { Processor = rx, File = fwd.FileName });
					// Break stops the scan even when the version check skipped the file, so a
					// later entry for the same band is never tried.
					break;
				}
			}
			// Find main processor applicable fw data.
			foreach (Pkg.UpgradeInfo.FwData fwd in pkg.Upgrade.FW)
			{
				// Only the first main processor entry in the package is considered; any further
				// ones are ignored.
				if (!fwd.IsMainProcessor)
					continue;
				// Here we have main processor and file which can be used for upgrade.
				if (!checkVersion)
					_upgData.Add(new UpgData() { Processor = _mainProcessor, File = fwd.FileName });
				else
					if (_mainProcessor.Parent.ProductVer != null &&
						fwd.Version != null &&
						!_mainProcessor.Parent.ProductVer.Equals(fwd.Version))
						_upgData.Add(new UpgData() { Processor = _mainProcessor, File = fwd.FileName });
				break;
			}
			// Throws when nothing was selected, including the case where every version matched
			// under checkVersion.
			if (_upgData.Count <= 0)
				throw new Exception("None fw file found to be used for upgrade.");

			if (_upgFile != null)
				_upgFile = null;
			// Create file, hardcoded SREC.
			_upgFile = new SRec();

			// Take first device component and process upgrade.
			_upgProcIndex = 0;
			IsRunning = true;
			// Receivers are upgraded first, the main processor last; each next step is started
			// from OnProcUpgradeDone.
			UpgradeProcessor(_upgData[_upgProcIndex].Processor, _upgData[_upgProcIndex].File);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Starts upgrate for specified processor with specified file.
		/// </summary>
		/// <param name="processor">Device processor for upgrade.</param>
		/// <param name="file">File to be used for upgrade of device processor.</param>
		private void UpgradeProcessor(Processor processor, string file)
		{
			// A processor that is neither Concentrator nor Rx starts nothing and never raises
			// Done, so the sequence stalls there.
			OldMrkFwUpgrader upgr = null;
			Status upgrStat = UpgradeStatus;
			if (processor is Concentrator)
			{
				upgr = (processor as Concentrator).Upgrader;
				upgrStat = Status.UpgConc;
			}
			else if (processor is Rx)
			{
				upgr = (processor as Rx).Upgrader;
				upgrStat = Status.UpgRx;
			}
			// Update current status.
			if (upgr != null)
			{
				// Handler is attached per step and removed in OnProcUpgradeDone, so one upgrader
				// reused for several steps is not double-subscribed.
				upgr.Done += new ActivityDoneEventHandler(OnProcUpgradeDone);
				UpgradeStatus = upgrStat;
				upgr.FwUpgrade(file, Pkg.FileType.SRec, false);
			} // Do it if processor can be updated.
		}

		private void OnProcUpgradeDone(object sender, ActivityDoneEventArgs e)
		{
			OldMrkFwUpgrader upgr = sender as OldMrkFwUpgrader;
			if (upgr != null)
			{
				upgr.Done -= OnProcUpgradeDone;
				if (e.Result == ActivityResultCode.Success)
				{
					// Advances only on OK; the first failure stops the sequence and reports that
					// result.
					if (_upgProcIndex + 1 < _upgData.Count)
					{
						_upgProcIndex++;
						UpgradeProcessor(_upgData[_upgProcIndex].Processor, _upgData[_upgProcIndex].File);
					}
					else // No any other component to be updated, done.
					{
						// Idle is restored only on success; on failure UpgradeStatus keeps the
						// last step's value.
						UpgradeStatus = Status.Idle;
						OnDone(ActivityResultCode.Success, "MRK920 device FW upgrade completed.");
					} // Done, no processor left.
				} // No error occured.
				else
					OnDone(e.Result, e.Message);
			} // Step done if processor invocator type is proper.
		}

		private void OnDone(ActivityResultCode code, string msg)
		{
			IsRunning = false;
			if (Done != null)
				Done(this, new ActivityDoneEventArgs(code, msg));
		}

		#endregion

		/// <summary>
		/// Pairs a processor with the package file name chosen for it.
		/// </summary>
		private class UpgData
		{
			public Processor Processor { get; set; }
			public string File { get; set; }
		}
	}
}
