using System;
using Brarolio.Core.Data;

namespace SeldeVo.DataList
{
    /// <summary>
    /// Base of every data list parameter; Address packs domain, ID and index (see DataList).
    /// Parameters of one ID with an index attribute above 1 are one instance per Index.
    /// </summary>
    public abstract class Parameter : ModelBase
    {
        public uint Address { get; internal set; }
        public int ID { get; internal set; }
        public int DomainId { get; internal set; }
        /// <summary>
        /// Element index of an indexed parameter, -1 for a single one.
        /// </summary>
        public int Index { get; internal set; }
        public string Name { get; internal set; }
        public string DisplayName { get; internal set; }
        public DataType Type { get; internal set; }
        public Access Access { get; internal set; }
        /// <summary>
        /// Bytes the value takes in a payload.
        /// </summary>
        public int ProtcolDataSize { get; protected internal set; }
        /// <summary>
        /// Lowest firmware version that has the parameter; null when every version has it.
        /// </summary>
        public string SupportedVersion { get; internal set; }

        internal ReadOnParameterChange ReadOnChange { get; } = new ReadOnParameterChange();
        internal byte[] LastPayload { get; set; }

        /// <summary>
        /// True when no lowest version is given or the product version is not known yet.
        /// </summary>
        public bool IsSupportedByTarget(Version productVer)
        {
            if (string.IsNullOrEmpty(SupportedVersion) || productVer == null)
                return true;
            return productVer >= Version.CreateFromString(SupportedVersion);
        }

        public abstract void SetFromPayload(byte[] data, int index);
    }
}
