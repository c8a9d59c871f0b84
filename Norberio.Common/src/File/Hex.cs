/*
 * Reads and writes Intel HEX images as lists of address-tagged records. Record.Create parses one
 * line and checks its checksum. Given no buffer size, Load keeps each line as its own record.
 * Given a size, it turns extended linear address records into full 32-bit addresses, merges
 * contiguous data lines into blocks up to that size, and drops the other record types. Save works
 * on copies, splits blocks over 255 bytes, and writes an extended address line whenever the upper
 * 16 bits change.
 */
using System;
using System.IO;

using Norberio.Common.File;

namespace Norberio.Common.File
{
	public class Hex : UpgradeFile
	{
		public class Record : UpgradeRecord
		{
			public enum Type
			{
				Data = 0,
				EndOfFile = 1,
				ExtSegmentAd = 2,
				StartSegmentAd = 3,
				ExtLinearAd = 4,
				StartLinearAd = 5
			}

			private Type _type;

			private Record() { }
			public Record(ushort len, uint loadOffset, Type type, byte[] data) : base(len, loadOffset, data)
			{
				this._type = type;
				this._checksum = CalculateChecksum(); 
			}
			public Record(Record record) : base(record)
			{
				this._type = record._type;
			}
			public static Record Create(string line)
			{
				line.Trim();
				string msg;
				if(line[0] == ':')
				{
					Record record = new Record();
					try
					{
						// The layout after ':' is count (2 hex digits), address (4), type (2), two
						// digits per data byte, then the checksum (2). For example,
						// ":0300300002337A1E" gives 3 bytes 02 33 7A at 0x0030, type 0 and
						// checksum 1E.
						int idx = 1;
						string token = line.Substring(idx, 2);
						record._dataLen = Convert.ToByte(token, 16);
						record._data = new byte[record._dataLen];
						idx += 2;

						token = line.Substring(idx, 4);
						record._loadOffset = Convert.ToUInt16(token, 16);
						idx += 4;

						token = line.Substring(idx, 2);
						record._type = (Type)Convert.ToByte(token, 16);
						idx += 2;

						for(int i=0; i<record._dataLen;i++)
						{
							token = line.Substring(idx, 2);
							record._data[i] = Convert.ToByte(token, 16);
							idx += 2;
						}

						token = line.Substring(idx, 2);
						byte checksum = Convert.ToByte(token, 16);

						byte calcChecksum = record.CalculateChecksum();
						if(checksum == calcChecksum)
						{
							record._checksum = checksum;
							return record;
						}
						msg = "Invalid checksum on line:\n";
						msg = msg + line + "\n";
						msg = msg + $"Calculated value: {calcChecksum:X2}.";
					}
					catch (Exception e)
					{
						Log.TraceException(e);
						msg = "An error occured parsing hex file line:\n";
						msg = msg + line + "\n\n";
						msg = msg + "Error: " + e.Message;
					}
				}
				else
				{
					msg = "Line doesn't start with ':' character.";
				}
				throw new Exception(msg);
			}

			/// <summary>
			/// Keeps the first maxSize bytes here and returns the rest as a new record at the next
			/// address, or null when the data already fits. For example, 300 bytes at 0x1000 split
			/// at 255 keep 255 here and return 45 bytes at 0x10FF.
			/// </summary>
			public override UpgradeRecord Split(int maxSize)
			{
				if (_dataLen > maxSize)
				{
					int remSize = _dataLen - maxSize;

					byte[] remData =InitSplit(maxSize);

					this._checksum = CalculateChecksum();

					// The full address is kept, so a record that was shifted by an extended
					// linear offset keeps its upper bits.
					uint addr = (uint)(this._loadOffset + this._dataLen);
					return new Record((ushort)remSize, addr, _type, remData);
				}
				return null;
			}

			/// <summary>
			/// Returns the two's complement of the byte sum of count, address, type and data. Only
			/// the low 16 address bits are summed, so a record shifted by an extended offset still
			/// matches the line Save writes.
			/// </summary>
			private byte CalculateChecksum()
			{
				//Add record size
				byte checksum = (byte)((_dataLen >> 8) & 0xff);
				checksum += (byte)(_dataLen & 0xff);

				//Add load offset
				checksum += (byte)((_loadOffset >> 8) & 0xff);
				checksum += (byte)(_loadOffset & 0xff);

				//Add record type
				checksum += (byte)_type;

				//Add record data
				if (_data != null)
				{
					for (int i = 0; i < _data.Length; i++)
					{
						checksum += _data[i];
					}
				}
				checksum = (byte)-checksum;
				return checksum;
			}

			public override void UpdateChecksum()
			{
				_checksum = CalculateChecksum();
			}

			public Type RecordType { get { return _type; } }
		}

		public override void Load(string fileName, int maxBuffSize)
		{
			FileInfo file = new FileInfo(fileName);
			if (file.Exists)
			{
				StreamReader reader = null;
				try
				{
					reader = new StreamReader(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read));
					_records.Clear();

					// With no buffer size, each line becomes a record as read, with all record
					// types kept and addresses left at 16 bits.
					if (maxBuffSize == 0)
					{
						_Load(reader);
						return;
					}

					string line = reader.ReadLine();

					uint addrOffset = 0;
					Record rebuiltRecord = null;
					do
					{
						var record = Record.Create(line);

						switch (record.RecordType)
						{
							case Record.Type.Data:
								// Adds the upper address set by the last extended linear address
								// record.
								record.LoadOffset+= addrOffset;

								if (rebuiltRecord == null)
								{
									rebuiltRecord = record;
								}
								else
								{
									uint next = rebuiltRecord.LoadOffset + rebuiltRecord.DataLen;
									uint end = next+record.DataLen;

									// Merges only when the record starts exactly where the block
									// ends and the grown block stays within maxBuffSize. For
									// example, 16-byte lines at 0x0000 and 0x0010 merge under 32,
									// but a third would make 48 and so starts a new block.
									if(( next== record.LoadOffset) && ((end- rebuiltRecord.LoadOffset) <= maxBuffSize))
                                    {
										rebuiltRecord.Add(record.Data);
										rebuiltRecord.UpdateChecksum();
									}
									else
									{
										_records.Add(new Record(rebuiltRecord));
										rebuiltRecord = record;
									}
								}
								break;
							case Record.Type.ExtLinearAd:
								// The two data bytes are the upper address, high byte first, so
								// data 00 01 sets an offset of 0x00010000.
								addrOffset = ((uint)record.Data[0] << 8) + record.Data[1];
								addrOffset= addrOffset << 16;
								break;
						}
						line = reader.ReadLine();
					}
					while (line != null);
					if (rebuiltRecord != null)
					{
						_records.Add(new Record(rebuiltRecord));
					}
					reader.Close();
				}
				catch (Exception e)
				{
					Log.TraceException(e);
					if(reader!=null) reader.Close();
					throw e;
				}
			}
			else
			{
				throw new Exception(string.Format("File: {0} doesn't exist.", fileName));
			}
		}
        private void _Load(StreamReader reader)
        {
            string line = reader.ReadLine();
            while (line != null)
            {
                _records.Add(Record.Create(line));
                line = reader.ReadLine();
            }
            reader.Close();
        }
        public override void Save(string fileName)
		{
			StreamWriter writer = new StreamWriter(fileName, false);
			try
			{
				uint upper = 0;
				// Copies, so that splitting a long block for writing leaves the loaded records whole.
				var records = Records.ConvertAll(r => (UpgradeRecord)new Record((Record)r));
				for (int i = 0; i < records.Count; i++)
				{
					var record = (records[i] as Record);
					// One count byte holds at most 255 data bytes, so a longer block goes out as
					// several lines.
					var tail = record.Split(0xFF);
					// The tail is inserted right after the current record, so the loop visits it
					// next and splits it again if it is still longer than 255 bytes.
					if (tail != null) records.Insert(i + 1, tail);
					// upper starts at 0, so records below 64 KiB need no extended address line.
					if ((record.LoadOffset >> 16) != upper)
					{
						upper = record.LoadOffset >> 16;
						// The fixed bytes 02, 00, 00 and 04 sum to 6, and the two upper bytes are
						// added before negating. For example, upper 0x0001 gives 0xF9, written as
						// ":020000040001F9".
						byte extChecksum = (byte)(0x100 - ((6 + (upper >> 8) + (upper & 0xFF)) & 0xFF));
						writer.WriteLine($":02000004{upper:X4}{extChecksum:X2}");
					}
					// The upper address bits go into an extended linear address record, and
					// only the low 16 bits of LoadOffset are written in X4 format.
					var line = $":{record.DataLen:X2}{(record.LoadOffset & 0xFFFF):X4}{(int)record.RecordType:X2}";
					for(int j=0; j < record.DataLen; j++)
					{
						line+= $"{record.Data[j]:X2}";
					}
					line += $"{record.Checksum:X2}";
					writer.WriteLine(line);
				}
			}
			catch (Exception e)
			{
				Log.TraceException(e);
				writer.Close();
				// On failure the writer is closed and the partial file deleted before the
				// exception is rethrown.
				new FileInfo(fileName).Delete();
				throw e;
			}
			writer.Close();
		}
	}
}
