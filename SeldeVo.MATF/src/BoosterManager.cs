/*
 * Tracks the DC setting of each registered input slot and raises an event listing the slots
 * allowed to select high boost. A setting counts as high boost when its enum value is HMinus or
 * higher. While fewer slots than the limit (2 by default) use high boost, every registered slot is
 * listed. Once the limit is reached, only the slots already on high boost are listed. The event is
 * raised only when the number of high-boost slots changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldeVo.MATF.Data;

namespace SeldeVo.MATF;

/// <summary>
/// Counts input slots whose DC setting is HMinus (high boost) or higher and reports which slots may select
/// high boost, up to a limit.
/// </summary>
public class BoosterManager
{
    /// <summary>
    /// Mirrors the keys of _values and is used only to reject duplicate registrations.
    /// </summary>
    private List<InputSlotId> _slots = new List<InputSlotId>();
    private Dictionary<InputSlotId, DL_DcType> _values = new Dictionary<InputSlotId, DL_DcType>();
    private int _highBboostActiveMax;
    /// <summary>
    /// The last count reported through the event; it starts at 0, so the first change to a high
    /// setting raises the event.
    /// </summary>
    private int _highBoostCount;

    public event EventHandler<List<InputSlotId>> InputSlotsAllowedToHighBoosterChanged;

    public BoosterManager(int highBoostActiveMax = 2)
    {
        _highBboostActiveMax = highBoostActiveMax;
    }

    public void RegisterSlot(InputSlotId slotId)
    {
        if (!_slots.Contains(slotId))
        {
            _slots.Add(slotId);
            // A newly registered slot starts at None, which is below HMinus, so it does not count
            // toward the limit.
            _values.Add(slotId, DL_DcType.None);
        }
    }

    public void BoosterChanged(InputSlotId slotId, DL_DcType value)
    {
        // Updates for slots that were never registered are ignored.
        if (_values.ContainsKey(slotId))
        {
            _values[slotId] = value;
            UpdateBoosterPermissions();
        }
    }

    private void UpdateBoosterPermissions()
    {
        bool hasChanged = false;
        var newList = new List<InputSlotId>();
        // Relies on the enum's numeric order: every value at or above HMinus counts as high boost.
        var boosterCount = _values.Count(x => x.Value >= DL_DcType.HMinus);

        // A change between two high values, or between two low values, leaves the count the same,
        // so no event is raised.
        if (_highBoostCount != boosterCount)
        {
            // True means the limit has been reached. With a limit of 2 and slots A=HMinus,
            // B=HMinus, C=None, the count is 2, so only A and B are listed. If B drops back to
            // None, the count is 1 and all three slots are listed again.
            var permission = boosterCount >= _highBboostActiveMax;

            foreach (var item in _values)
            {
                if (item.Value >= DL_DcType.HMinus || !permission)
                {
                    newList.Add(item.Key);
                }
            }
            hasChanged = true;
            _highBoostCount = boosterCount;
        }

        if (hasChanged)
        {
            InputSlotsAllowedToHighBoosterChanged?.Invoke(this, newList);
        }
    }

}
