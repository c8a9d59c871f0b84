/*
 * Describes one device memory region (base address, size, type, erase sector size and upgrade
 * flags) and tests whether an address span fits inside it.
 */
using System;
using System.Runtime.InteropServices.ComTypes;
using Ionic.Zip;
using Norberio.Common.Data;

namespace SeldeVo
{
    public class DeviceMemory
    {
        public int BaseAd { get; }
        public int Size { get; }
        public WDevice.MemType Type { get; }
        public int ErasSectorSize { get; }
        public bool EraseForUpgrade { get; }
        public bool WriteForUpgrade { get; }
        public string Name { get; }
        public bool CanBeRead { get; }
        public int FwAssociation { get; }

        public DeviceMemory(int baseAd, int size, WDevice.MemType memType, 
            int eraseSectorSize, bool eraseForUpgrade, string name = "", bool canBeRead = false, int fwAssociation = 0,
            bool? writeForUpgrade = null)
        {
            BaseAd = baseAd;
            Size = size;
            Type = memType;
            ErasSectorSize = eraseSectorSize;
            EraseForUpgrade = eraseForUpgrade;
            Name = name;
            CanBeRead = canBeRead;
            FwAssociation = fwAssociation;

            // When no write flag is given, writability for upgrade follows the erase-for-upgrade
            // flag.
            if (writeForUpgrade != null)
            {
                WriteForUpgrade = (bool)writeForUpgrade;
            }
            else
            {
                WriteForUpgrade = EraseForUpgrade;
            }
        }

        /// <summary>
        /// Upgrade requests are rejected up front for regions not writable for upgrade; other
        /// requests check bounds only.
        /// </summary>
        public bool IsInRange(int ad, int size, bool forUpgrade)
        {
            if (forUpgrade && !WriteForUpgrade)
            {
                // Memory is not usable for upgrade (payload and fpga are accessed through upgrade handler)
                return false;
            }

            // The span must lie wholly inside [BaseAd, BaseAd + Size). With BaseAd 0x1000 and Size
            // 0x100, address 0x10F0 with size 0x10 ends at 0x1100 and passes, while size 0x11
            // fails.
            if (ad >= BaseAd && ad + size <= BaseAd + Size)
            {
                return true;
            }

            return false;
        }
    }
}
