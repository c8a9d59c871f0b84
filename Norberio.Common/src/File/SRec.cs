/*
 * Reads and writes Motorola S-record images as lists of address-tagged records. Record.Create
 * picks the address width from the type digit, derives the data length from the count byte and
 * checks the checksum. Load merges contiguous S1, S2 and S3 lines of one type into blocks up to
 * maxBuffSize bytes. It stores header, count and termination records in place, closing any open
 * block first. Save works on copies, splits long blocks and rebuilds each count byte from the data
 * length.
 */
using System;
using System.IO;

namespace Norberio.Common.File
{
	public class SRec : UpgradeFile
	{
		public class Record : UpgradeRecord
		{
			public enum Type
			{
				/// <summary>
				/// Each value is the digit after 'S', and the member name is what Save writes as
				/// the line prefix.
				/// </summary>
				S0 = 0, S1, S2, S3, S5 = 5, S7 = 7, S8, S9 = 9
			}
			/// <summary>
			/// The count byte: the number of address, data and checksum bytes that follow it on the
			/// line.
			/// </summary>
			protected byte _len;
			private Type _type;
			private Record() { }
			public Record(ushort len, uint loadOffset, Type type, byte[] data) : base(len, loadOffset, data)
			{
				this._type = type;
				this._len = CountByte();
				this._checksum = CalculateChecksum(); 
			}
			public Record(Record record) : base(record)
			{
				this._type = record._type;
				this._len = record._len;
			}
			public static Record Create(string line)
			{
				line.Trim();
				string msg;
				if(line[0] == 'S')
				{
					Record record = new Record();
					try
					{
						int idx = 1;
						// For example, "S107100001020304DE" gives type S1, count 7, address
						// 0x1000, data 01 02 03 04 and checksum DE.
						string token = line.Substring(idx, 1);
						record._type = (Type)Convert.ToByte(token, 16);
						idx++;
						token = line.Substring(idx, 2);
						record._len = Convert.ToByte(token, 16);
						idx += 2;
						byte addrSize = 0;

						switch (record._type)
						{
							case Type.S0:
							case Type.S1:
							case Type.S5:
							case Type.S9:
								token = line.Substring(idx, 4);
								record._loadOffset = Convert.ToUInt16(token, 16);
								idx += 4;
								// The data length is the count minus the address bytes and the
								// checksum byte, so for S1 a count of 7 leaves 4 data bytes.
								addrSize = (byte)(record._len - 3);
								break;
							case Type.S2:
							case Type.S8:
								token = line.Substring(idx, 6);
								record._loadOffset = Convert.ToUInt32(token, 16);
								idx += 6;
								addrSize = (byte)(record._len - 4);
								break;
							case Type.S3:
							case Type.S7:
								token = line.Substring(idx, 8);
								record._loadOffset = Convert.ToUInt32(token, 16);
								addrSize = (byte)(record._len - 5);
								idx += 8;
								break;
						}
						record._dataLen = addrSize;
						record._data = new byte[addrSize];
						for (int i = 0; i < record._data.Length; i++)
						{
							token = line.Substring(idx, 2);
							record._data[i] = Convert.ToByte(token, 16);
							idx += 2;
						}
						token = line.Substring(idx, 2);
						byte checksum = Convert.ToByte(token, 16);

						byte calcChecksum = record.CalculateChecksum();
						if (checksum == calcChecksum)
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
						msg = "An error occured parsing srec file line:\n";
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


			public override UpgradeRecord Split(int maxSize)
			{
				if (_dataLen > maxSize)
				{
					int remSize = _dataLen - maxSize;

					byte[] remData = InitSplit(maxSize);

					this._len = CountByte();
					this._checksum = CalculateChecksum();

					uint addr = (uint)(this._loadOffset + this._dataLen);
					return new Record((ushort)remSize, addr, _type, remData);
				}
				return null;
			}

			/// <summary>
			/// Returns the ones' complement of the low byte of the sum of count, address bytes and
			/// data. All four address bytes are summed, and the zero upper bytes of a shorter
			/// address add nothing.
			/// </summary>
			private byte CalculateChecksum()
			{
				int checksum = _len;

				var buff = BitConverter.GetBytes(_loadOffset);
				for (int i = 0; i < buff.Length; i++)
				{
					checksum += buff[i];
				}

				if (_data != null)
				{
					for (int i = 0; i < _data.Length; i++)
					{
						checksum += _data[i];
					}
				}
				// -b - 1 equals ~b, so a sum whose low byte is 0x21 gives 0xDE.
				checksum = (-((byte)checksum)) - 1;
				return (byte)checksum;
			}

			public override void UpdateChecksum()
			{
				// The count is rebuilt first because merging changes the data length, and the
				// count is part of the checksum.
				_len = CountByte();
				_checksum = CalculateChecksum();
			}

			/// <summary>
			/// The count is data length plus address width plus one checksum byte, so S1 with 4
			/// data bytes gives 7. Save splits longer blocks before writing, so the byte cast fits
			/// every written line.
			/// </summary>
			private byte CountByte()
			{
				int addrSize;
				switch (_type)
				{
					case Type.S2:
					case Type.S8:
						addrSize = 3;
						break;
					case Type.S3:
					case Type.S7:
						addrSize = 4;
						break;
					default:
						addrSize = 2;
						break;
				}
				return (byte)(_dataLen + addrSize + 1);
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
					string line = reader.ReadLine();

					Record rebuiltRecord = null;
					// Starting at S0 lets the first data record open a block, since no block
					// exists yet.
					Record.Type lastType= Record.Type.S0;
					do
					{
						var record = Record.Create(line);

						switch (record.RecordType)
						{
							case Record.Type.S1:
							case Record.Type.S2:
							case Record.Type.S3:
								// A change between S1, S2 and S3 closes the block, so one block
								// never mixes address widths.
								if(record.RecordType != lastType && rebuiltRecord!=null)
								{
									_records.Add(new Record(rebuiltRecord));
									rebuiltRecord = record;
								}
								else
								{
									if (rebuiltRecord == null)
									{
										rebuiltRecord = record;
									}
									else
									{
										uint next = rebuiltRecord.LoadOffset + rebuiltRecord.DataLen;
										uint end = (uint)(next + record.DataLen);

										// Uses the same join rule as the Intel HEX loader. With
										// maxBuffSize 0, a record with data never joins, so each
										// line stays its own record.
										if ((next == record.LoadOffset) && ((end - rebuiltRecord.LoadOffset) <= maxBuffSize))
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
								}
								lastType= record.RecordType;
								break;
							// Non-data records end any open block, so the stored list keeps the
							// file's order.
							default:
								if (rebuiltRecord != null)
								{
									_records.Add(new Record(rebuiltRecord));
									rebuiltRecord = null;
								}
								_records.Add(record);
								lastType = record.RecordType;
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
					if (reader != null) reader.Close();
					throw e;
				}
			}
			else
			{
				throw new Exception(string.Format("File: {0} doesn't exist.", fileName));
			}
		}

		/// <summary>
		/// Writes one line per record, a record longer than one count byte allows as several lines,
		/// rebuilding the count byte as data length plus address size plus one checksum byte.
		/// </summary>
		public override void Save(string fileName)
		{
			StreamWriter writer = new StreamWriter(fileName, false);
			try
			{
				// Copies, so that splitting a long block for writing leaves the loaded records whole.
				var records = Records.ConvertAll(r => (UpgradeRecord)new Record((Record)r));
				for (int i = 0; i < records.Count; i++)
				{
					var record = (records[i] as Record);
					// 250 data bytes plus a four-byte address and the checksum fill the count byte.
					var tail = record.Split(0xFF - 4 - 1);
					// The tail is inserted after the current record, so it is visited next and
					// split again if still too long.
					if (tail != null) records.Insert(i + 1, tail);
					var line = record.RecordType.ToString();
					switch (record.RecordType)
					{
						case Record.Type.S0:
						case Record.Type.S1:
						case Record.Type.S5:
						case Record.Type.S9:
							// The count is rebuilt here from DataLen; X4, X6 and X8 pad the
							// address to the field width of its type.
							line+= $"{record.DataLen + 2 + 1:X2}{record.LoadOffset:X4}";
							break;
						case Record.Type.S2:
						case Record.Type.S8:
							line += $"{record.DataLen + 3 + 1:X2}{record.LoadOffset:X6}";
							break;
						case Record.Type.S3:
						case Record.Type.S7:
							line += $"{record.DataLen + 4 + 1:X2}{record.LoadOffset:X8}";
							break;
					}
					if (record.Data != null)
					{
						for (int j = 0; j < record.Data.Length; j++)
						{
							try
							{
								line += $"{record.Data[j]:X2}";

							}
							catch (Exception e)
							{
								Log.TraceException(e);
							}
						}
					}
					// The stored checksum matches the rebuilt count because Split and
					// UpdateChecksum recompute both together.
					line += $"{record.Checksum:X2}";
					writer.WriteLine(line);
				}
			}
			catch (Exception e)
			{
				Log.TraceException(e);
				writer.Close();
				new FileInfo(fileName).Delete();
				throw e;
			}
			writer.Close();
		}
	}
}
