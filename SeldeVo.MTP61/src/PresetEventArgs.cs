using Brarolio.Core.DataList;

using System;
using System.Collections.Generic;

using Norberio.Common;
using SeldeVo.Extensions;
using Norberio.Protocol;

namespace SeldeVo.MTP61
{
    /// <summary>
    /// MTP61 Presets event args.
    /// </summary>
   public class PresetEventArgs : EventArgs
   {
      /// <summary>
      /// Type of the preset event.
      /// </summary>
      public PresetType Type { get; internal set; }
      /// <summary>
      /// Index of the selected preset.
      /// </summary>
      public int Index { get; internal set; }
   }

    /// <summary>
    /// MTP61 Presets collection.
    /// </summary>
    public class PresetsCollection : Dictionary<PresetType, Preset>
   {
      private NetV21CmdSender _sender;
      private Version _minVer;
      private bool _browsing;
      private readonly Dictionary<PresetType, int> _presetsNum;
      private PresetType _browsingType;
      private readonly Dictionary<PresetType, Presets> _presets;
      /// <summary>
      /// Event fired when device presets collection have been read.
      /// </summary>
      public event EventHandler BrowseCompleted;
      /// <summary>
        /// Event fired when device presets collection have been loaded.
        /// </summary>
      public event EventHandler<PresetEventArgs> PresetLoaded;
      /// <summary>
      /// Event fired when device presets collection have been saved.
      /// </summary>
      public event EventHandler<PresetEventArgs> PresetSaved;
      /// <summary>
      /// Event fired when device presets collection have been cleared.
      /// </summary>
      public event EventHandler<PresetEventArgs> PresetCleared;
      /// <summary>
      /// Event fired when device presets all collection have been cleared.
      /// </summary>
      public event EventHandler<PresetEventArgs> AllPresetCleared;
      /// <summary>
      /// Event fired when device presets collection have been restored to factory values.
      /// </summary>
      public event EventHandler FactoryRestored;

      /// <summary>
      /// True if Presets Browsing has been completed.
      /// </summary>
      public bool IsBrowsed { get; private set; }
      /// <summary>
      /// True if the device family and version support presets.
      /// </summary>
      public bool IsSupportedByTarget { get; private set; }

      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="minSupprtedVersion">The minimum version that supports Presets.</param>
      public PresetsCollection(Version minSupprtedVersion)
      {
         // Both types are registered up front with empty lists and zero counts, so dictionary
         // lookups succeed before any enumeration.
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
        /// Receive a response message, and update preset status accordingly.
        /// </summary>
        /// <param name="msg">Received response message.</param>
        /// <returns> True if the message is valid, false otherwise. </returns>
        internal bool SetMessageResponse(NETv21Msg msg)
      {
         switch ((NETv21Msg.Command)msg.Header.Command)
         {
            case NETv21Msg.Command.Prs_Enum:
               // The enumerate reply must be exactly 4 bytes. The count at byte 1 sizes the user list
               // and the count at byte 3 sizes the factory list before both are browsed.
               if (msg.PayloadSize == 4)
               {
                  _presetsNum[PresetType.User] = msg.Payload[1];
                  _presetsNum[PresetType.Preset] = msg.Payload[3];
                   // The second browse overwrites _browsingType. BrowseCompleted therefore fires
                   // only on the last Preset reply.
                   BrowsePresets(PresetType.User);
                   BrowsePresets(PresetType.Preset);
               }

               break;
            case NETv21Msg.Command.Prs_GetInfo:
                if (msg.PayloadSize >= 2)
                {
                    PresetType type = (PresetType)msg.Payload[0];
                    int idx = msg.Payload[1];
                    // Drops replies for unknown types or for indices outside the list built by the
                    // last browse. Replies that arrive before any browse are dropped as well.
                    if (_presets.ContainsKey(type) && idx < _presets[type].Count)
                    {
                        // The preset is valid only when byte 2 equals 1. The name at byte 3 is
                        // read only for valid presets.
                        _presets[type][idx].IsValid = (msg.Payload[2] == 1);
                        if (_presets[type][idx].IsValid)
                        {
                            _presets[type][idx].SetNameFromPayload(msg.Payload, 3);
                        }
                        // Completion is keyed on the last index answering. If replies arrive out
                        // of order, it fires before the others.
                        if (_browsing && type == _browsingType && idx == _presets[type].Count - 1)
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
                    int idx = msg.Payload[1];
                    if (_presets.ContainsKey(type) && idx < _presets[type].Count)
                    {
                        _presets[type][idx].IsValid = true;
                        // The save reply carries the name starting at byte 2.
                        _presets[type][idx].SetNameFromPayload(msg.Payload, 2);
                        OnPresetSaved(type, idx);
                    }
                }

                break;
            case NETv21Msg.Command.Prs_Load:
                if (msg.PayloadSize >= 2)
                {
                    PresetType type = (PresetType)msg.Payload[0];
                    int idx = msg.Payload[1];
                    if (_presets.ContainsKey(type) && idx < _presets[type].Count)
                    {
                        OnPresetLoaded(type, idx);
                    }
                }

                break;
            case NETv21Msg.Command.Prs_Name:
                if (msg.PayloadSize >= 2)
                {
                    PresetType type = (PresetType)msg.Payload[0];
                    int idx = msg.Payload[1];
                    if (_presets.ContainsKey(type) && idx < _presets[type].Count)
                    {
                        _presets[type][idx].SetNameFromPayload(msg.Payload, 2);
                    }
                }

                break;
            case NETv21Msg.Command.Prs_Clear:
                // Expects exactly 2 bytes. Only the validity flag is reset; the stored name is
                // kept.
                if (msg.PayloadSize == 2)
                {
                    PresetType type = (PresetType)msg.Payload[0];
                    int idx = msg.Payload[1];
                    if (_presets.ContainsKey(type) && idx < _presets[type].Count)
                    {
                        _presets[type][idx].IsValid = false;
                        OnPresetCleared(type, idx);
                    }
                }

                break;
            case NETv21Msg.Command.Prs_Factory:
                // No payload check is done for this command.
                OnFactoryRestored();
                break;
            case NETv21Msg.Command.Prs_ClearAll:
                if (msg.PayloadSize == 1)
                {
                    PresetType type = (PresetType)msg.Payload[0];
                    if (_presets.ContainsKey(type))
                    {
                        // Re-reads the cleared type from the device. The event below is raised
                        // even for an unknown type.
                        BrowsePresets(type);
                    }
                    OnAllPresetCleared(type);
                }
                break;
            default:
                // False tells the caller that the command is not a preset command.
                return false;
        }
        return true;
    }

      private void BrowsePresets(PresetType type)
      {
         // Starting a browse clears IsBrowsed and empties the list of that type.
         _browsing = true;
         IsBrowsed = false;
         _browsingType = type;
         _presets[type].Clear();
         // A placeholder is added before each info request so the reply finds its slot. With a
         // count of 0 nothing is sent and this browse never completes.
         for (int idx = 0; idx < _presetsNum[type]; ++idx)
         {
            _presets[type].Add(new Preset()
            {
               Type = type
            });
            SendCmd_PresetGetInfo(type, idx);
         }
      }

      /// <summary>
      /// Set Target device version.
      /// </summary>
      /// <param name="ver">Device firmware version.</param>
      public void SetDeviceVersion(Version ver)
      {
         // Presets count as supported for any version equal to or above the minimum.
         IsSupportedByTarget = (ver >= _minVer);
      }

      #region Device→Controller events

      /// <summary>
      /// Send an OnBrowseCompleted event.
      /// Triggered when device presets collection has been read.
      /// </summary>
      protected void OnBrowseCompleted()
      {
         IsBrowsed = true;
         _browsing = false;
         BrowseCompleted?.Invoke(this, EventArgs.Empty);
      }

      /// <summary>
      /// Send an OnPresetSaved event.
      /// Triggered when device preset has been saved.
      /// </summary>
      /// <param name="type">Type of the saved preset.</param>
      /// <param name="index">Saved preset index.</param>
      protected void OnPresetSaved(PresetType type, int index)
      {
         PresetSaved?.Invoke(this, new PresetEventArgs() { Type = type, Index = index });
      }

      /// <summary>
      /// Send an OnPresetLoaded event.
      /// Triggered when device preset has been loaded.
      /// </summary>
      /// <param name="type">Type of the loaded preset.</param>
      /// <param name="index">Loaded preset index.</param>
      protected void OnPresetLoaded(PresetType type, int index)
      {
         PresetLoaded?.Invoke(this, new PresetEventArgs() { Type = type, Index = index });
      }

      /// <summary>
      /// Send an OnPresetCleared event.
      /// Triggered when device preset has been cleared.
      /// </summary>
      /// <param name="type">Type of the cleared preset.</param>
      /// <param name="index">Cleared preset index.</param>
      protected void OnPresetCleared(PresetType type, int index)
      {
         PresetCleared?.Invoke(this, new PresetEventArgs() { Type = type, Index = index });
      }

      /// <summary>
      /// Send an OnAllPresetCleared event.
      /// Triggered when device preset has been cleared.
      /// </summary>
      /// <param name="type">Type of the cleared preset.</param>
      protected void OnAllPresetCleared(PresetType type)
      {
         // Index -1 stands for every preset of the type.
         AllPresetCleared?.Invoke(this, new PresetEventArgs() { Type = type, Index = -1 });
      }

      /// <summary>
      /// Send an OnFactorRestored event.
      /// Triggered when device devices collection has been restored to factory values.
      /// </summary>
      protected void OnFactoryRestored()
      {
         FactoryRestored?.Invoke(this, EventArgs.Empty);
      }

        #endregion
        #region Controller→Device commands
        /// <summary>
        /// Send the PRESET_ENUMERATE command
        /// </summary>
        public void SendCmd_PresetEnumerate()
        {
            // _sender is assigned only through Sender. Any command sent before that throws
            // NullReferenceException.
            _sender.SendCmd_PresetEnumerate();
        }

        /// <summary>
        /// Send the PRESET_GET_INFO command
        /// </summary>
        /// <param name="type">The preset type.</param>
        /// <param name="index">The preset position.</param>
        public void SendCmd_PresetGetInfo(PresetType type, int index)
      {
         _sender.SendCmd_PresetGetInfo((int)type, index);
      }

      /// <summary>
      /// Send the PRESET_SAVE command
      /// </summary>
      /// <param name="type">The preset type.</param>
      /// <param name="index">The preset position.</param>
      /// <param name="name">The preset name.</param>
      public void SendCmd_PresetSave(PresetType type, int index, string name)
      {
         // The name length is fixed at 16, matching Preset.NAME_SIZE.
         _sender.SendCmd_PresetSave((int)type, index, name, 16);
      }

      /// <summary>
      /// Send the PRESET_LOAD command
      /// </summary>
      /// <param name="type">The preset type.</param>
      /// <param name="index">The preset position.</param>
      public void SendCmd_PresetLoad(PresetType type, int index)
      {
         _sender.SendCmd_PresetLoad((int)type, index);
      }

      /// <summary>
      /// Send the PRESET_READ_NAME command
      /// </summary>
      /// <param name="type">The preset type.</param>
      /// <param name="index">The preset position.</param>
      public void SendCmd_PresetReadName(PresetType type, int index)
      {
         _sender.SendCmd_PresetReadName((int)type, index);
      }

      /// <summary>
      /// Send the PRESET_WRITE_NAME command
      /// </summary>
      /// <param name="type">The preset type.</param>
      /// <param name="index">The preset position.</param>
      /// <param name="name">The preset name.</param>
      /// <param name="maxNameLength">The maximum allowed length for name.</param>
      public void SendCmd_PresetWriteName(PresetType type, int index, string name, int maxNameLength)
      {
        _sender.SendCmd_PresetWriteName((int)type, index, name, maxNameLength);
      }

      /// <summary>
      /// Send the PRESET_CLEAR command
      /// </summary>
      /// <param name="type">The preset type.</param>
      /// <param name="index">The preset position.</param>
      public void SendCmd_PresetClear(PresetType type, int index)
      {
         _sender.SendCmd_PresetClear((int)type, index);
      }

      /// <summary>
      /// Send the PRESET_RESTORE_FACTORY command
      /// </summary>
      public void SendCmd_PresetRestoreFactory()
      {
         ((NetV2CmdSender)_sender).SendCmd_PresetRestoreFactory();
      }

      /// <summary>
      /// Send the PRESET_CLEAR_ALL command.
      /// </summary>
      public void SendCmd_PresetClearAll(PresetType type)
      {
         _sender.SendCmd_PresetClearAll((int)type);
      }



        #endregion
        /// <summary>
        /// Get preset collection by given type.
        /// </summary>
        /// <param name="type">Device preset type.</param>
        /// <returns>The preset collection corresponding to the provided type.</returns>
        public Presets GetPresets(PresetType type)
      {
         // Returns null for a type that was not registered in the constructor.
         if (_presets.ContainsKey(type))
         {
            return _presets[type];
         }
         return null;
      }

      /// <summary>
      /// CURRENTLY NOT IMPLEMENTED SENDER
      /// </summary>
      /// <param name="type">Device preset type.</param>
      public void SendCmd_ClearAll(PresetType type)
      {

      }


      /// <summary>
      /// AppMessageSender object, usually pointing to the forwarder AppMessageSender.
      /// </summary>
      public AppMsgSender Sender
      {
         set
         {
            // Throws InvalidCastException if the value is not a NetV21CmdSender.
            _sender = (NetV21CmdSender)value;
         }
      }
   }
}
