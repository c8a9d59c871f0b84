/*
 * Plain data classes describing one device parameter: its ID, value type, unit, allowed ranges,
 * factory value, the command bytes tied to it, and its access direction. No logic or validation is
 * applied here.
 */
using System;
using System.Collections.Generic;

namespace SeldeVo
{
    /// <summary>
    /// One named numeric range with its step; a DeviceParam can carry several of these in Ranges.
    /// </summary>
    public class ParamRange
    {
        public double Min
        { get; set; }

        public double Max
        { get; set; }

        public double Step
        { get; set; }

        public string Name
        { get; set; }
    }

    public class DeviceParam
    {
        public enum ParamType
        {
            STRING,
            TAB,
            ENUM,
            BOOL,
            UINT8,
            INT8,
            UINT16,
            INT16,
            UINT32,
            INT32,
            FLOAT
        }

        public enum AccessDir
        {
            RO = 0,         // Read-Only
            WO = 1,         // Write-Only
            RW = 2          // Read/Write
        }

        public int ID
        { get; set; }

        public ParamType Type
        { get; set; }

        public string Unit
        { get; set; }

        public List<ParamRange> Ranges
        { get; set; }

        /// <summary>
        /// Held as object, so its runtime type is not tied to Type here.
        /// </summary>
        public object FactoryValue
        { get; set; }

        public bool IsChannel
        { get; set; }

        public List<byte> Command
        { get; set; }

        public AccessDir Access
        { get; set; }
    }
}
