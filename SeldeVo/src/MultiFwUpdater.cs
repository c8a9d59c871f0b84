/*
 * Tracks a per-file update state for a multi-file firmware update and maps each file number to a
 * boot operation. The constructor adds a leading None to the caller's operations and then calls
 * Reset, which gives one Idle state per operation entry, keyed from 1. Callers set and read states
 * by those keys. Unknown keys are ignored on write and return Invalid on read. Whether an update
 * is supported or required is decided by the two injected delegates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldeVo
{
    public class MultiFwUpdater : Netv21FwUpgrader, IMultiFwUpdater
    {
        private List<FwUpdateExecOperation> _operations;

        /// <summary>
        /// Key is the fw file to update, value is the state of the file
        /// </summary>
        private Dictionary<int, FwUpdateState> _fwUpdateState;

        private Func<bool> _isFwUpdateSupported;
        private Func<int, Version, bool> _isFwUpdateRequired;

        public MultiFwUpdater(Processor device, List<FwUpdateExecOperation> operations,
            Func<bool> isFwUpdateSupported, Func<int, Version, bool> isFwUpdateRequired,
            Func<Version, int> maxErrorsOnUpdateGetter = null) : base(device, maxErrorsOnUpdateGetter)
        {
            _fwUpdateState = new Dictionary<int, FwUpdateState>();

            // A null operations list throws here, before the delegate null checks run.
            _operations = new List<FwUpdateExecOperation>(1 + operations.Count);
            // the initial operation is set to None so that the first fw is considered not already updated and it is updated
            _operations.Add(FwUpdateExecOperation.None);
            _operations.AddRange(operations);

            _isFwUpdateSupported = isFwUpdateSupported ?? throw new NullReferenceException(nameof(isFwUpdateSupported));
            _isFwUpdateRequired = isFwUpdateRequired ?? throw new NullReferenceException(nameof(isFwUpdateRequired));

            Reset();
        }

        /// <summary>
        /// This is one more than the number of tracked states; with two caller operations there are
        /// states 1–3, so it returns 4.
        /// </summary>
        public int FwNumberToUpdate => _fwUpdateState.Count + 1;

        public bool IsFwUpdateSupported => _isFwUpdateSupported();

        public void Reset()
        {
            _fwUpdateState.Clear();

            // Keys start at 1 while list indexes start at 0, so state key k lines up with
            // _operations[k], which is caller operation k−1.
            int i = 1;
            foreach (var _ in _operations)
                _fwUpdateState.Add(i++, FwUpdateState.Idle);
        }

        public bool IsFwUpdateRequired(int index, Version version)
        {
            return _isFwUpdateRequired(index, version);
        }

        public void SetFwFileState(int index, FwUpdateState state)
        {
            if (_fwUpdateState.ContainsKey(index))
                _fwUpdateState[index] = state;
        }

        public FwUpdateState GetFwUpdateState(int index)
        {
            if (_fwUpdateState.ContainsKey(index))
                return _fwUpdateState[index];
            else
                return FwUpdateState.Invalid;
        }

        public FwUpdateExecOperation GetFwUpdateRequiredBootOperation(int index)
        {
            // With two caller operations, index 1 and 2 return those operations, index 0 returns
            // the leading None, and index 3 (the last state key) also falls through to None. A
            // negative index makes the list throw.
            if (index < _operations.Count)
                return _operations[index];
            else
                return FwUpdateExecOperation.None;
        }
    }
}
