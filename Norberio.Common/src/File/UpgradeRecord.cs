/*
 * A block of bytes at a load address, with its length and a checksum that derived record types
 * compute and split.
 */
using System;

namespace Norberio.Common.File
{
	public class UpgradeRecord
	{
		public const int DEFAULT_RECORD_LENGTH = 32;

		public byte[] Data { get { return _data; } }
		public ushort DataLen { get { return _dataLen; } }
		public uint LoadOffset { get { return _loadOffset; } internal set { _loadOffset = value; } }
		public byte Checksum { get { return _checksum; } }

		protected ushort _dataLen;
		protected byte[] _data;
		protected uint _loadOffset;
		protected byte _checksum;

		public UpgradeRecord() { }

		/// <summary>
		/// Copies the first len bytes of data, cutting off any extra; null data leaves the array
		/// null while the length is still len.
		/// </summary>
		public UpgradeRecord(ushort len, uint loadOffset, byte[] data)
		{
			_dataLen = len;
			this._loadOffset = loadOffset;
			if (data != null)
			{
				this._data = new byte[_dataLen];
				if (this._dataLen == data.Length)
				{
					this._data = (byte[])data.Clone();
				}
				else
				{
					for (int i = 0; i < _dataLen; i++)
					{
						this._data[i] = data[i];
					}
				}
			}
		}

		/// <summary>
		/// The data array is cloned, so a copy can be split or extended without changing the
		/// source.
		/// </summary>
		public UpgradeRecord(UpgradeRecord record)
		{
			this._dataLen = record._dataLen;
			this._loadOffset = record._loadOffset;
			if (record._data != null)
				this._data = (byte[])record._data.Clone();
			this._checksum = record._checksum;
		}

		public virtual UpgradeRecord Split(int remSize)
		{
			throw new Exception("UpgradeRecord::UpgradeRecord() must be overriden in derived class!");
		}

		/// <summary>
		/// Keeps the first maxSize bytes and returns the rest; callers check first that maxSize is
		/// below the length. For example, 300 bytes split at 255 keep 255 and return 45.
		/// </summary>
		protected byte[] InitSplit(int maxSize)
		{
			byte[] head = new byte[maxSize];
			byte[] rem = new byte[this._dataLen - maxSize];
			Array.Copy(this._data, 0, head, 0, maxSize);
			Array.Copy(this._data, maxSize, rem, 0, rem.Length);
			this._data = (byte[])head.Clone();
			this._dataLen = (ushort)maxSize;
			return rem;
		}

		public virtual void UpdateChecksum() { }

		/// <summary>
		/// Appends bytes and updates the length but not the checksum, which callers refresh through
		/// UpdateChecksum.
		/// </summary>
		public void Add(byte[] data)
		{
			if (data == null || data.Length == 0) return;

			int len = this.DataLen;
			Array.Resize(ref _data, len + data.Length);
			Array.Copy(data, 0, _data, len, data.Length);
			_dataLen = (ushort)_data.Length;
		}
	}
}
