/*
 * Holds an image file's records; Load and Save do nothing here, so derived formats supply them.
 */
using System.Collections.Generic;

namespace Norberio.Common.File
{
	public class UpgradeFile
	{
		protected List<UpgradeRecord> _records;
		public List<UpgradeRecord> Records { get { return _records; } }

		public UpgradeFile()
		{
			_records = new List<UpgradeRecord>();
		}

		public virtual void Load(string fileName, int maxBuffSize = 0) { }
		public virtual void Save(string fileName) { }

		/// <summary>
		/// Returns the first record whose range holds ad, end excluded, or null when none does. For
		/// example, 16 bytes at 0x100 cover 0x100 through 0x10F.
		/// </summary>
		public UpgradeRecord FindRecord(int ad)
		{
			for (int i = 0; i < _records.Count; i++)
			{
				var r = _records[i];
				if (ad >= r.LoadOffset && ad < (r.LoadOffset + r.DataLen))
					return r;
			}
			return null;
		}
	}
}
