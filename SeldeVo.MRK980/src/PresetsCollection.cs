/*
 * Keeps local copies of the device's user and factory preset slots in step with NETv21 replies,
 * and sends preset commands through an assigned sender. A 4-byte enumerate reply sets the slot
 * counts and browses both types: each list is filled with placeholder slots and an info request
 * goes out per slot. Info replies fill validity and names, and the reply for the last slot of the
 * type being browsed raises BrowseCompleted. Save, load, rename, clear and factory replies update
 * the matching slot and raise their events.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using Norberio.Common;
using Norberio.Protocol;

namespace SeldeVo.MRK980
{
    public class PresetEventArgs : EventArgs
    {
        public PresetType Type { get; internal set; }

        public int Index { get; internal set; }
    }

    public class PresetsCollection : Dictionary<PresetType, Preset>
    {
        public event EventHandler BrowseCompleted;
        public event EventHandler<PresetEventArgs> PresetLoaded;
        public event EventHandler<PresetEventArgs> PresetSaved;
        public event EventHandler<PresetEventArgs> PresetCleared;
        public event EventHandler<PresetEventArgs> AllPresetCleared;
        public event EventHandler FactoryRestored;


        /// <summary>
        /// One slot list per preset type. Both keys exist from construction, so lookups of User or
        /// Preset never miss.
        /// </summary>
        private readonly Dictionary<PresetType, Presets> _presets;
        private NetV21CmdSender _sender;
        private Version _minVer;
        private bool _browsing;
        /// <summary>
        /// Slot counts from the last enumerate reply, reused whenever a type is browsed again, as
        /// after a clear-all.
        /// </summary>
        private readonly Dictionary<PresetType, int> _presetsNum;
        /// <summary>
        /// The type whose last info reply ends the current browse.
        /// </summary>
        private PresetType _browsingType;


        public bool IsBrowsed { get; private set; }

        public bool IsSupportedByTarget { get; private set; }


        public PresetsCollection(Version minSupprtedVersion)
        {
            _minVer = minSupprtedVersion;

            IsBrowsed = false;
            _browsing = false;
            _presets = new Dictionary<PresetType, Presets>();
            _presets.Add(PresetType.User, new Presets());
            _presets.Add(PresetType.Preset, new Presets());
            _presetsNum = new Dictionary<PresetType, int>();
            _presetsNum.Add(PresetType.User, 0);
            _presetsNum.Add(PresetType.Preset, 0);
        }


        /// <summary>
        /// Returns true for any preset command, even if its payload was ignored. Returns false for
        /// any other command, without touching state.
        /// </summary>
        internal bool SetMessageResponse(NETv21Msg msg)
        {
            switch ((NETv21Msg.Command)msg.Header.Command)
            {
                case NETv21Msg.Command.Prs_Enum:
                    if (msg.PayloadSize == 4)
                    {
                        // The count at byte 1 sizes the user list and the count at byte 3 the
                        // factory list.
                        _presetsNum[PresetType.User] = msg.Payload[1];
                        _presetsNum[PresetType.Preset] = msg.Payload[3];
                        // The second browse runs right after the first and leaves _browsingType
                        // set to Preset, so BrowseCompleted follows the last factory-slot info
                        // reply.
                        BrowsePresets(PresetType.User);
                        BrowsePresets(PresetType.Preset);
                    }

                    break;
                case NETv21Msg.Command.Prs_GetInfo:
                    if (msg.PayloadSize >= 2)
                    {
                        PresetType type = (PresetType)msg.Payload[0];
                        int index = msg.Payload[1];

                        // Replies for an unknown type, or for an index at or beyond the current
                        // list length, are dropped. This also drops replies that arrive after a
                        // new browse has shortened the list.
                        if (_presets.ContainsKey(type)
                            && index < _presets[type].Count)
                        {
                            // Byte 2 is the valid flag, and for a valid slot the name starts at
                            // byte 3. An invalid slot keeps its previous name.
                            _presets[type][index].IsValid = (msg.Payload[2] == 0x01);

                            if (_presets[type][index].IsValid)
                            {
                                _presets[type][index].SetNameFromPayload(msg.Payload, 3);
                            }

                            // Only the reply for the last index of the type being browsed
                            // completes the browse. With 5 user and 3 factory slots, that is the
                            // factory reply for index 2.
                            if (_browsing
                                && (type == _browsingType)
                                && (index == _presets[type].Count - 1))
                            {
                                OnBrowseCompleted();
                            }
                        }
                    }
                    break;
                case NETv21Msg.Command.Prs_Save:
                    if (msg.PayloadSize >= 2)
                    {
                        PresetType type = (PresetType)msg.Payload[0];
                        int index = msg.Payload[1];

                        if (_presets.ContainsKey(type)
                            && index < _presets[type].Count)
                        {
                            _presets[type][index].IsValid = true;
                            // A save reply carries the name from byte 2 and always marks the slot
                            // valid.
                            _presets[type][index].SetNameFromPayload(msg.Payload, 2);
                            OnPresetSaved(type, index);
                        }
                    }
                    break;
                case NETv21Msg.Command.Prs_Load:
                    if (msg.PayloadSize >= 2)
                    {
                        PresetType type = (PresetType)msg.Payload[0];
                        int index = msg.Payload[1];

                        if (_presets.ContainsKey(type)
                            && index < _presets[type].Count)
                        {
                            OnPresetLoaded(type, index);
                        }
                    }
                    break;
                // A rename reply changes only the name and leaves IsValid as it was.
                case NETv21Msg.Command.Prs_Name:
                    if (msg.PayloadSize >= 2)
                    {
                        PresetType type = (PresetType)msg.Payload[0];
                        int index = msg.Payload[1];

                        if (_presets.ContainsKey(type)
                            && index < _presets[type].Count)
                        {
                            _presets[type][index].SetNameFromPayload(msg.Payload, 2);
                        }
                    }
                    break;
                case NETv21Msg.Command.Prs_Clear:
                    if (msg.PayloadSize == 2)
                    {
                        PresetType type = (PresetType)msg.Payload[0];
                        int index = msg.Payload[1];

                        if (_presets.ContainsKey(type)
                            && index < _presets[type].Count)
                        {
                            _presets[type][index].IsValid = false;
                            OnPresetCleared(type, index);
                        }
                    }
                    break;
                case NETv21Msg.Command.Prs_Factory:
                    // No slot is changed here; the local lists keep their contents until a new
                    // enumerate or browse.
                    OnFactoryRestored();
                    break;
                case NETv21Msg.Command.Prs_ClearAll:
                    if (msg.PayloadSize == 1)
                    {
                        PresetType type = (PresetType)msg.Payload[0];
                        if (_presets.ContainsKey(type))
                        {
                            // The cleared type is browsed again with its stored count.
                            // AllPresetCleared is raised even for a type that has no list.
                            BrowsePresets(type);
                        }
                        OnAllPresetCleared(type);
                    }
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces the type's list with fresh slots and sends one info request per slot. IsBrowsed
        /// stays false until the completing reply arrives.
        /// </summary>
        private void BrowsePresets(PresetType type)
        {
            _browsing = true;
            IsBrowsed = false;
            _browsingType = type;
            _presets[type].Clear();
            for (int i = 0; i < _presetsNum[type]; i++)
            {
                _presets[type].Add(new Preset{Type = PresetType.User});
                SendCmd_PresetGetInfo(type, i);
            }
        }

        /// <summary>
        /// Support is decided by System.Version ordering, which compares components numerically, so
        /// 2.1 is below 2.10. A version equal to the minimum counts as supported.
        /// </summary>
        public void SetDeviceVersion(Version ver)
        {
            IsSupportedByTarget = ver >= _minVer;
        }

        protected void OnBrowseCompleted()
        {
            IsBrowsed = true;
            _browsing = false;
            BrowseCompleted?.Invoke(this, EventArgs.Empty);
        }

        protected void OnPresetSaved(PresetType type, int index)
        {
            PresetSaved?.Invoke(this, new PresetEventArgs {Type = type, Index = index});
        }

        protected void OnPresetLoaded(PresetType type, int index)
        {
            PresetLoaded?.Invoke(this, new PresetEventArgs { Type = type, Index = index });
        }

        protected void OnPresetCleared(PresetType type, int index)
        {
            PresetCleared?.Invoke(this, new PresetEventArgs { Type = type, Index = index });
        }

        /// <summary>
        /// Index -1 marks that the event covers the whole type rather than one slot.
        /// </summary>
        protected void OnAllPresetCleared(PresetType type)
        {
            AllPresetCleared?.Invoke(this, new PresetEventArgs { Type = type, Index = -1});
        }

        protected void OnFactoryRestored()
        {
            FactoryRestored?.Invoke(this, EventArgs.Empty);
        }


        // sequence
        public void SendCmd_PresetEnumerate()
        {
            // Every SendCmd_ method goes through _sender, which stays null until the Sender
            // property is set.
            _sender.SendCmd_PresetEnumerate();
        }
        public void SendCmd_PresetGetInfo(PresetType type, int index)
        {
            _sender.SendCmd_PresetGetInfo((int)type, index);
        }

        public void SendCmd_PresetSave(PresetType type, int index, string name)
        {
            // The name limit passed on is NAME_SIZE, the same 16 characters used when names are
            // read back.
            _sender.SendCmd_PresetSave((int)type, index, name, Preset.NAME_SIZE);
        }

        public void SendCmd_PresetLoad(PresetType type, int index)
        {
            _sender.SendCmd_PresetLoad((int)type, index);
        }

        public void SendCmd_PresetReadName(PresetType type, int index)
        {
            _sender.SendCmd_PresetReadName((int)type, index);
        }

        public void SendCmd_PresetWriteName(PresetType type, int index, string name, int maxNameLength)
        {
            _sender.SendCmd_PresetWriteName((int)type, index, name, maxNameLength);
        }

        public void SendCmd_PresetClear(PresetType type, int index)
        {
            _sender.SendCmd_PresetClear((int)type, index);
        }

        public void SendCmd_PresetRestoreFactory()
        {
            ((NetV2CmdSender)_sender).SendCmd_PresetRestoreFactory();
        }

        public void SendCmd_PresetClearAll(PresetType type)
        {
            _sender.SendCmd_PresetClearAll((int)type);
        }

        /// <summary>
        /// Returns the live list, not a copy, or null for a type with no list.
        /// </summary>
        public Presets GetPresets(PresetType type)
        {
            if (_presets.ContainsKey(type))
            {
                return _presets[type];
            }
            return null;
        }

        public void SendCmd_ClearAll(PresetType type)
        {
        }

        // properties
        public AppMsgSender Sender
        {
            // Only a NetV21CmdSender is accepted; any other AppMsgSender makes the cast throw
            // InvalidCastException.
            set { _sender = (NetV21CmdSender)value; }
        }
    }
}
