/*
 * Abstract base for firmware upgraders whose steps come entirely from a subclass. FwUpgrade loads
 * a Hex or SRec file and stores the file type and verify flag. It then hands control to
 * StartFwUpgrade, and replies to RxMsg. The base versions of both throw, so subclasses must
 * override them. The base class supplies shared state plus the OnDone and OnActivity helpers for
 * completion and progress.
 */
using System;
using Norberio.Common.File;
using static SeldeVo.FwUpgrade.Pkg;
using Norberio.Protocol;
using Norberio.Common;
using Log.Core;
using Serilog.Events;
using Microsoft.Extensions.Logging;

namespace SeldeVo
{
    public abstract class FwUpgraderOld
    {
        protected Processor _processor;
        protected UpgradeFile _upgFile;
        protected Status _status;
        protected bool _verify;
        protected int _pktIdx;
        protected UpgradeRecord _lastRecord;
        protected int _percentage;
        protected FileType _fileType;

        public event ActivityDoneEventHandler Done;

        public FwUpgraderOld(Processor processor)
        {
            if (processor == null)
                throw new Exception("Null device passed to FwUpgrader constructor");

            _status = Status.Idle;
            _processor = processor;
        }

        public virtual void FwUpgrade(string fileName, FileType fileType, bool check)
        {
            try
            {
                if(_upgFile != null)
                {
                    _upgFile = null;
                }
                switch (fileType)
                {
                    case FileType.Hex:
                        _upgFile = new Hex();
                        break;
                    case FileType.SRec:
                        _upgFile = new SRec();
                        break;
                    default:
                        throw new Exception("Invalid upgrade file format");
                }
                // Loads with a packet length of 0, unlike FwUpgrader, which passes its
                // MaxPacketLen.
                _upgFile.Load(fileName, 0);
                _fileType = fileType;
                _verify = check;
                // An exception from the subclass start step is also caught below and wrapped as a
                // file-loading error.
                StartFwUpgrade();
            }
            catch (Exception e)
            {
                Norberio.Common.Log.TraceException(e);
                throw new Exception("Error occurred loading upgrade file.", e);
            }
        }

        public virtual void RxMsg(Msg msg)
        {
            throw new Exception("RxMsg must be overriden in derived class.");
        }

        protected virtual void StartFwUpgrade()
        {
            throw new Exception("EraseDeviceMemories must be overriden in derived class.");
        }

        protected void OnDone(ActivityResultCode result)
        {
            OnDone(result, "");
        }

        protected void OnDone(ActivityResultCode result, string msg)
        {
            // The status is set to Idle before Done is raised, so handlers see Running as false.
            _status = Status.Idle;
		    if (Done != null)
            {
                Done(_processor, new ActivityDoneEventArgs(result, msg));
            }
        }

        protected void OnActivity(int index, int max, string text)
        {
            // max must be non-zero; the percentage is forwarded only when it changes.
            int ac = ((index * 100) / max);
            if (ac != _percentage)
            {
                _percentage = ac;
                _processor.OnActivity(_percentage, text);
            }
        }

        public bool Running
        {
            get { return _status != Status.Idle; }
        }

        public bool IsBootRequired { get; set; }

        public bool IsFwUpdateProcessActive { get; set; }

        /// <summary>
        /// Only Idle counts as not running; this enum has no Executing state.
        /// </summary>
        protected enum Status
        {
            Idle = 0,
            Erasing = 1,
            Writing = 2,
            Reading = 3
        }
    }
}
