/*
 * Nested static classes of constants that rename NETv21Msg enum members. MsgGroup has one constant
 * per group, MsgCommand has one class per MsgGroup name whose members alias that group's commands,
 * and MsgFormat gives field sizes in bytes. Being const, each value is copied into the calling
 * code at compile time and can serve as a switch case label. A command from MsgCommand.X belongs
 * with the group MsgGroup.X, as the prefixes of the enum members show. Names here and in the enums
 * often differ, so trace a value by the enum member it aliases.
 */
namespace Norberio.Protocol
{
    /// <summary>
    /// NETv21 message names by group, for NETv21Msg.Create: each name stands for a value of
    /// NETv21Msg.Group or NETv21Msg.Command. MsgFormat gives the byte size of each payload field type.
    /// </summary>
    public static class MsgData
    {
        /// <summary>
        /// Five constants differ from the group they alias: AUTOSTATUS is Control,
        /// PROTOCOL_EXTENSION is Plm, PRESET is Prs, PARAMS is Net and OPTIONS is ChannelMemory.
        /// SYSTEM, BOOTLOADER, DATALIST, ALARM and SERVICE keep the enum name in upper case.
        /// </summary>
        public static class MsgGroup
        {
            public const NETv21Msg.Group SYSTEM = NETv21Msg.Group.System;
            public const NETv21Msg.Group BOOTLOADER = NETv21Msg.Group.Bootloader;
            public const NETv21Msg.Group AUTOSTATUS = NETv21Msg.Group.Control;
            public const NETv21Msg.Group PROTOCOL_EXTENSION = NETv21Msg.Group.Plm;
            public const NETv21Msg.Group PRESET = NETv21Msg.Group.Prs;
            /// <summary>
            /// PARAMS is the Net group, the same group under which Netv21Bridge wraps each bridged
            /// message as a Net_Bridge command.
            /// </summary>
            public const NETv21Msg.Group PARAMS = NETv21Msg.Group.Net;
            public const NETv21Msg.Group DATALIST = NETv21Msg.Group.DataList;
            public const NETv21Msg.Group OPTIONS = NETv21Msg.Group.ChannelMemory;
            public const NETv21Msg.Group ALARM = NETv21Msg.Group.Alarm;
            public const NETv21Msg.Group SERVICE = NETv21Msg.Group.Service;
        }

        /// <summary>
        /// For example, MsgCommand.PRESET.Save aliases Prs_Save and belongs with MsgGroup.PRESET,
        /// which is Group.Prs.
        /// </summary>
        public static class MsgCommand
        {
            public static class SYSTEM
            {
                public const NETv21Msg.Command Open = NETv21Msg.Command.System_Open;
                public const NETv21Msg.Command Close = NETv21Msg.Command.System_Close;
                public const NETv21Msg.Command ReadID = NETv21Msg.Command.System_Id;
                public const NETv21Msg.Command ReadSerial = NETv21Msg.Command.System_Serial;
                public const NETv21Msg.Command ReadWho = NETv21Msg.Command.System_Who;
                public const NETv21Msg.Command ReadAppVer = NETv21Msg.Command.System_AppVer;
                public const NETv21Msg.Command ReadBlVer = NETv21Msg.Command.System_BootVer;
                public const NETv21Msg.Command ReadStatus = NETv21Msg.Command.System_Status;
                public const NETv21Msg.Command ReadStatusExt = NETv21Msg.Command.System_Status_Ext;
                public const NETv21Msg.Command ReadErrors = NETv21Msg.Command.System_Error;
                public const NETv21Msg.Command ReadEvents = NETv21Msg.Command.System_Event;
                /// <summary>
                /// This Reset is System_Reset, while ALARM.Reset is Alarms_Reset, so the enclosing
                /// class decides which reset is meant.
                /// </summary>
                public const NETv21Msg.Command Reset = NETv21Msg.Command.System_Reset;
                public const NETv21Msg.Command ReadConfig = NETv21Msg.Command.System_Config;
                public const NETv21Msg.Command EnableLog = NETv21Msg.Command.System_Log;
                /// <summary>
                /// ReadSerialAux aliases System_SerialAux, a member separate from the System_Serial
                /// that ReadSerial names.
                /// </summary>
                public const NETv21Msg.Command ReadSerialAux = NETv21Msg.Command.System_SerialAux;
            }

            public static class BOOTLOADER
            {
                public const NETv21Msg.Command ReadMemory = NETv21Msg.Command.Bootloader_Read;
                public const NETv21Msg.Command Erase = NETv21Msg.Command.Bootloader_Erase;
                public const NETv21Msg.Command WriteMemory = NETv21Msg.Command.Bootloader_Write;
                public const NETv21Msg.Command Execute = NETv21Msg.Command.Bootloader_Exec;
                /// <summary>
                /// FW_Update aliases Bootloader_UpdateSize.
                /// </summary>
                public const NETv21Msg.Command FW_Update = NETv21Msg.Command.Bootloader_UpdateSize;
            }

            /// <summary>
            /// The members are Control group commands, and only Ctrl aliases Control_Autostatus.
            /// </summary>
            public static class AUTOSTATUS
            {
                public const NETv21Msg.Command Ctrl = NETv21Msg.Command.Control_Autostatus;
                public const NETv21Msg.Command FrontPanelBlink = NETv21Msg.Command.Control_Blink;
                public const NETv21Msg.Command SavePar = NETv21Msg.Command.Control_Save;
                public const NETv21Msg.Command RemoteScan = NETv21Msg.Command.Control_ScanStart;
                public const NETv21Msg.Command RemoteScanStop = NETv21Msg.Command.Control_ScanStop;
                public const NETv21Msg.Command CalTone = NETv21Msg.Command.Control_CalTone;
                public const NETv21Msg.Command ActCode = NETv21Msg.Command.Control_ActCode;
                /// <summary>
                /// TuneCh aliases Control_TunedCh.
                /// </summary>
                public const NETv21Msg.Command TuneCh = NETv21Msg.Command.Control_TunedCh;
                public const NETv21Msg.Command RemoteGroupScan = NETv21Msg.Command.Control_ScanGrStart;
                public const NETv21Msg.Command SaAnalysis = NETv21Msg.Command.Control_SaStart;
                public const NETv21Msg.Command AvailCompander = NETv21Msg.Command.Control_AvailableComp;
            }

            public static class PROTOCOL_EXTENSION
            {
                public const NETv21Msg.Command PlmCommunicationTimeout = NETv21Msg.Command.Plm_CommunicationTimeout;
                public const NETv21Msg.Command PlmCommunication = NETv21Msg.Command.Plm_Communication;
                public const NETv21Msg.Command PlmGetDevices = NETv21Msg.Command.Plm_GetDevices;
                public const NETv21Msg.Command PlmDiscovery = NETv21Msg.Command.Plm_Discovery;
                public const NETv21Msg.Command PlmDiscoveryMode = NETv21Msg.Command.Plm_DiscoveryMode;
                public const NETv21Msg.Command PlmDiscoveryInfo = NETv21Msg.Command.Plm_DiscoveryInfo;
                public const NETv21Msg.Command PlmDeviceInfo = NETv21Msg.Command.Plm_DeviceInfo;
                public const NETv21Msg.Command PlmClearMemory = NETv21Msg.Command.Plm_ClearMemory;
                public const NETv21Msg.Command PlmCommBegin = NETv21Msg.Command.Plm_CommBegin;
                public const NETv21Msg.Command PlmCommEnd = NETv21Msg.Command.Plm_CommEnd;
            }

            public static class PRESET
            {
                public const NETv21Msg.Command Enumerate = NETv21Msg.Command.Prs_Enum;
                public const NETv21Msg.Command Info = NETv21Msg.Command.Prs_GetInfo;
                public const NETv21Msg.Command Save = NETv21Msg.Command.Prs_Save;
                public const NETv21Msg.Command Load = NETv21Msg.Command.Prs_Load;
                public const NETv21Msg.Command Rename = NETv21Msg.Command.Prs_Name;
                public const NETv21Msg.Command Clear = NETv21Msg.Command.Prs_Clear;
                /// <summary>
                /// ItalyReset aliases Prs_Factory.
                /// </summary>
                public const NETv21Msg.Command ItalyReset = NETv21Msg.Command.Prs_Factory;
                public const NETv21Msg.Command ClearAll = NETv21Msg.Command.Prs_ClearAll;
                public const NETv21Msg.Command StoreAllPar = NETv21Msg.Command.Prs_StoreAllPar;
                public const NETv21Msg.Command GetLoaded = NETv21Msg.Command.Prs_Loaded;
            }

            public static class PARAMS
            {
                /// <summary>
                /// BridgeEnable aliases Net_Bridge_Enable, a different command from the Net_Bridge
                /// that Netv21Bridge wraps each message in.
                /// </summary>
                public const NETv21Msg.Command BridgeEnable = NETv21Msg.Command.Net_Bridge_Enable;
            }

            public static class DATALIST
            {
                /// <summary>
                /// Manager aliases DataList_Ver, while DataList aliases DataList_Data.
                /// </summary>
                public const NETv21Msg.Command Manager = NETv21Msg.Command.DataList_Ver;
                public const NETv21Msg.Command DataList = NETv21Msg.Command.DataList_Data;
            }

            public static class OPTIONS
            {
                /// <summary>
                /// Channel, Group and GroupFull alias members spelled ChannelMemmory_, while
                /// ChannelNameExp aliases ChannelMemory_Ch_Name. These are the enum member names as
                /// declared, so they must be written exactly so.
                /// </summary>
                public const NETv21Msg.Command Channel = NETv21Msg.Command.ChannelMemmory_Ch;
                public const NETv21Msg.Command Group = NETv21Msg.Command.ChannelMemmory_Gr;
                public const NETv21Msg.Command GroupFull = NETv21Msg.Command.ChannelMemmory_Gr_Full;
                public const NETv21Msg.Command ChannelNameExp = NETv21Msg.Command.ChannelMemory_Ch_Name;
            }

            public static class ALARM
            {
                /// <summary>
                /// The members alias enum commands with the plural prefix Alarms_, though the group
                /// is Alarm.
                /// </summary>
                public const NETv21Msg.Command Version = NETv21Msg.Command.Alarms_Ver;
                public const NETv21Msg.Command Table = NETv21Msg.Command.Alarms_Table;
                public const NETv21Msg.Command State = NETv21Msg.Command.Alarms_State;
                public const NETv21Msg.Command Queue = NETv21Msg.Command.Alarms_Queue;
                public const NETv21Msg.Command Descr = NETv21Msg.Command.Alarms_Descr;
                public const NETv21Msg.Command Enable = NETv21Msg.Command.Alarms_Enable;
                public const NETv21Msg.Command Reset = NETv21Msg.Command.Alarms_Reset;
            }

            public static class SERVICE
            {
                public const NETv21Msg.Command StartRfTest = NETv21Msg.Command.Service_StartTest;
                public const NETv21Msg.Command StopRfTest = NETv21Msg.Command.Service_StopTest;
                /// <summary>
                /// NetQATest aliases Service_Command.
                /// </summary>
                public const NETv21Msg.Command NetQATest = NETv21Msg.Command.Service_Command;
            }
        }

        /// <summary>
        /// The sizes come from C# sizeof and are fixed by the language: Bool, Byte and UInt8 are 1,
        /// UInt16 is 2, and Int32 and UInt32 are 4. Summing them gives a span of fields, for
        /// example a UInt16 and a UInt32 take 2 + 4 = 6 bytes.
        /// </summary>
        public static class MsgFormat
        {
            /// <summary>
            /// sizeof(bool) is the managed size of 1 byte, not the 4 bytes that default marshalling
            /// gives a bool.
            /// </summary>
            public static class Bool { public const int Size = sizeof(bool); }
            public static class Byte { public const int Size = sizeof(byte); }
            /// <summary>
            /// UInt8 and Byte are two names for the same 1-byte size.
            /// </summary>
            public static class UInt8 { public const int Size = sizeof(byte); }
            public static class UInt16 { public const int Size = sizeof(ushort); }
            public static class Int32 { public const int Size = sizeof(int); }
            public static class UInt32 { public const int Size = sizeof(uint); }
        }
    }
}
