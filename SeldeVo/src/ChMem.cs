/*
 * Keeps an in-memory copy of a device's channel memory as a grid of groups, each holding channels
 * with a frequency in Hz, visibility and lock bits and a read flag. It also keeps a separate sync
 * group, an optional free group and a per-channel name/expander table. Device payload bytes are
 * decoded into frequencies, group headers and channel names. The memory can be saved to an
 * INI-style .wdf file or an XML .xwdf file and rebuilt from either. IsRead flags on groups and
 * channels mark which entries hold real data: the savers write only read entries, AllRead tests
 * completeness, and Validate can clear the flag to keep a channel from being written.
 */
using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using Norberio.Common.Data;
using Brarolio.Core.Data;
using Norberio.Common.File;
using Norberio.Common;
using System.Xml.Linq;

namespace SeldeVo
{
	/// <summary>
	/// Class that maintain a frequency and channel/group name memory.
	/// </summary>
	public class ChMem : ModelBase
	{
		/// <summary>
		/// Sizes for a VHF-UHF memory; CH_NUM also caps the channel range the savers accept,
		/// whatever ChannelsNum is.
		/// </summary>
		public const int GROUP_NUM = 40;	//VHF-UHF Group number
		public const int CH_NUM = 60;		//VHF-UHF Channels number
		/// <summary>
		/// Default indices for the sync and free groups, above the ordinary indices 0..39, so
		/// IsGroupHidden and IsChannelHidden can tell them apart from regular groups.
		/// </summary>
		public const int SYNC_GROUP = 100;
		public const int FREE_GROUP = 101;

		/// <summary>
		/// Regular groups, indexed 0..GroupsNum-1 and exposed as the live list through Groups.
		/// </summary>
		private List<Group> _groups;

		/// <summary>
		/// Channel name and expander entries keyed by channel index; AllRead expects at least one
		/// entry per channel of the widest group, and none may be null.
		/// </summary>
		public Dictionary<int, ChNameExp> ChNameExpMem { get; private set; }

		/// <summary>
		/// Number of groups.
		/// </summary>
		public int GroupsNum { get; private set; }

		/// <summary>
		/// Number of channels.
		/// </summary>
		public int ChannelsNum { get; private set; }

		/// <summary>
		/// Number of tuning sub channels.
		/// </summary>
		public int TuningChannelsCount { get; private set; } = 1;

		/// <summary>
		/// HasSyncGroup
		/// </summary>
		public bool HasSyncGroup { get; set; } = false;

		/// <summary>
		/// HasFreeGroup
		/// </summary>
		public bool HasFreeGroup { get; set; } = false;

		/// <summary>
		/// SyncGroup
		/// </summary>
		public int SyncGroupIndex { get; private set; }

		/// <summary>
		/// Free channel group when device has separated sync group.
		/// </summary>
		public int FreeGroupIndex { get; private set; }

		/// <summary>
		/// Free channel group when device has separated primary and auxiliar channels.
		/// </summary>
		private List<Channel> FreeChannels { get; set; }

		/// <summary>
		/// Channels located on the synced group.
		/// </summary>
		private List<Channel> SyncChannels { get; set; }

		/// <summary>
		/// The sync group always exists, named "SYNC"; the free group exists only when the free
		/// index is positive.
		/// </summary>
		public Group SyncGroup { get; private set; }
		public Group FreeGroup { get; private set; }

		/// <summary>
		/// When false, AllRead ignores ChNameExpMem so a device without channel names can still
		/// count as fully read.
		/// </summary>
		private bool _isChNameExpMemSupported = true;

		/// <summary>
		/// Groups below nFirstGroupLocked get only the Visible bit, so they start locked; e.g.
		/// nFirstGroupLocked = 2 makes groups 0 and 1 locked and the rest unlocked.
		/// </summary>
		public ChMem(int nGroups, int nChannels, int nFirstGroupLocked = 0,
			int syncGroup = SYNC_GROUP, int freeGroup = FREE_GROUP, int tuningChannels = 1)
		{

			// Load Groups
			_groups = new List<Group>(nGroups);
			// 0x01 | 0x02 = 0x03: visible and unlocked, the default for ordinary channels.
			byte freeFlags = (byte)(Group.GroupFlags.Visible | Group.GroupFlags.Unlocked);
			for (int i = 0; i < nGroups; i++)
			{
				byte groupFlags = freeFlags;
				if (i < nFirstGroupLocked)
					groupFlags = (byte)Group.GroupFlags.Visible;
				_groups.Add(new Group(i, nChannels, groupFlags));
			}

			// Only sets capacity; the table starts empty and is filled from payloads or files.
			ChNameExpMem = new Dictionary<int, ChNameExp>(nChannels);

			// Assign attributes.
			GroupsNum = nGroups;
			ChannelsNum = nChannels;
			SyncGroupIndex = syncGroup;
			FreeGroupIndex = freeGroup;
			TuningChannelsCount = tuningChannels;

			// Passing a free index of 0 or below leaves FreeChannels and FreeGroup null, so code
			// reading FreeGroup must allow for null.
			if (FreeGroupIndex > 0)
			{
				FreeChannels = new List<Channel>();
				for (int i = 0; i < TuningChannelsCount; i++)
				{
					FreeChannels.Add(new Channel(i, freeFlags));
				}
				// FreeGroup builds its own channel list; the FreeChannels list above is a separate
				// set of objects.
				FreeGroup = new Group(FreeGroupIndex, tuningChannels, freeFlags)
				{
					Name = "",
				};
			}

			// Sync channels are always built, one per tuning sub channel, with visible and
			// unlocked flags.
			SyncChannels = new List<Channel>();
			for (int i = 0; i < TuningChannelsCount; i++)
			{
				SyncChannels.Add(new Channel(i, freeFlags));
			}

			// Only the Visible bit is set, so the sync group and the channels it creates start
			// locked.
			SyncGroup = new Group(SyncGroupIndex, tuningChannels, (byte)Group.GroupFlags.Visible)
			{
				Name = "SYNC",
			};
		}

		/// <summary>
		/// Deep copy: groups are rebuilt with the same channel counts and flags, then values are
		/// copied over so the two memories share no Group or Channel objects.
		/// </summary>
		public ChMem(ChMem chMem)
		{
			// Create groups and channels list
			_groups = new List<Group>(chMem.Groups.Count);
			for (int i = 0; i < chMem.Groups.Count; i++)
			{
				_groups.Add(new Group(i, chMem.Groups[i].Channels.Count, chMem.Groups[i].Flags));
			}

			// With no groups the copy keeps ChNameExpMem null, and the name copy below is skipped.
			if (_groups.Count > 0)
				ChNameExpMem = new Dictionary<int, ChNameExp>(chMem.Groups[0].Channels.Count);

			// Copy data
			for (int i = 0; i < _groups.Count; i++)
			{
				_groups[i].Name = chMem.Groups[i].Name;
				_groups[i].Descr = chMem.Groups[i].Descr;
				_groups[i].IsRead = chMem.Groups[i].IsRead;
				for (int j = 0; j < _groups[i].Channels.Count; j++)
				{
					_groups[i].Channels[j].IsHidden = chMem.Groups[i].Channels[j].IsHidden;
					_groups[i].Channels[j].IsLocked = chMem.Groups[i].Channels[j].IsLocked;
					// Freq's setter forces IsRead to true, so IsRead must be copied after Freq to
					// keep an unread source channel unread.
					_groups[i].Channels[j].Freq = chMem.Groups[i].Channels[j].Freq;
					_groups[i].Channels[j].IsRead = chMem.Groups[i].Channels[j].IsRead;
				}
			}

			if (ChNameExpMem != null)
			{
				foreach (KeyValuePair<int, ChNameExp> chNameExp in chMem.ChNameExpMem)
				{
					// Each entry is copied into a new ChNameExp, so editing a name in the copy
					// leaves the source unchanged.
					ChNameExpMem.Add(chNameExp.Key, new ChNameExp(chNameExp.Value.Channel, chNameExp.Value.Name, 
						chNameExp.Value.Expander, chNameExp.Value.ExpanderName));
				}
			}

			SyncGroupIndex = chMem.SyncGroupIndex;
			FreeGroupIndex = chMem.FreeGroupIndex;
			GroupsNum = chMem.GroupsNum;
			ChannelsNum = chMem.ChannelsNum;
			TuningChannelsCount = chMem.TuningChannelsCount;
			HasSyncGroup = chMem.HasSyncGroup;
			HasFreeGroup = chMem.HasFreeGroup;
			// Only name and flags of the sync and free groups are copied; their channels start at
			// defaults, and SyncChannels and FreeChannels stay null in the copy.
			if (chMem.SyncGroup != null)
				SyncGroup = new Group(SyncGroupIndex, chMem.SyncGroup.Channels.Count, chMem.SyncGroup.Flags) { Name = chMem.SyncGroup.Name };
			if (chMem.FreeGroup != null)
				FreeGroup = new Group(FreeGroupIndex, chMem.FreeGroup.Channels.Count, chMem.FreeGroup.Flags) { Name = chMem.FreeGroup.Name };
		}

		/// <summary>
		/// Decodes a 24-bit unsigned value from three bytes and scales it; big-endian bytes 01 02
		/// 03 give 66051, and with unit_base 25 the result is 1651275.
		/// </summary>
		public static int GetFreqFromMsgPayload(Byte[] data, int index, int unit_base, WDevice.Endianness endianness)
		{
			int freq;
			if (endianness == WDevice.Endianness.LittleEndian)
			{
				// Little-endian: the byte at index is the low byte.
				freq = (data[index + 2] << 16) + (data[index + 1] << 8) + data[index];
			}
			else
			{
				freq = (data[index] << 16) + (data[index + 1] << 8) + data[index + 2];
			}
			freq = freq * unit_base;
			return freq;

		}

		/// <summary>
		/// Decodes a 4-byte signed value; for non-little-endian data the four bytes are reversed in
		/// place, so the caller's buffer is changed and decoding the same bytes again gives a
		/// different result.
		/// </summary>
		public static int GetFreqFromNetv1MsgPayload(Byte[] data, int index, int unit_base, WDevice.Endianness endianness)
		{
			if (endianness != WDevice.Endianness.LittleEndian)
			{
				Array.Reverse(data, index, 4);
			}
			// BitConverter reads in the host's byte order, so after the reversal the value comes
			// out right on little-endian hosts.
			int freq = BitConverter.ToInt32(data, index);
			freq = freq * unit_base;
			return freq;

		}

		/// <summary>
		/// Check if a groups are locked.
		/// </summary>
		/// <returns>true if all groups are locked.</returns>
		public bool AllGroupsLocked()
		{
			// With no groups the loop never runs and the result is true; AllGroupsHidden behaves
			// the same.
			for (int i = 0; i < _groups.Count; i++)
			{
				if (!_groups[i].IsLocked)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Check if a groups are hidden.
		/// </summary>
		/// <returns>true if all groups are hidden.</returns>
		public bool AllGroupsHidden()
		{
			for (int i = 0; i < _groups.Count; i++)
			{
				if (!_groups[i].IsHidden)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Check if all groups and channels had read the memory from device.
		/// </summary>
		/// <returns></returns>
		public bool AllRead()
		{
			// Tracks the largest channel count over all groups; with 60-channel groups the name
			// table must hold at least 60 entries.
			int chExpNeededDevices = 0;

			for (int i = 0; i < _groups.Count; i++)
			{
				// Any unread group or channel ends the scan at once with false.
				if (!_groups[i].IsRead)
					return false;

				if (chExpNeededDevices < _groups[i].Channels.Count)
					chExpNeededDevices = _groups[i].Channels.Count;

				for (int j = 0; j < _groups[i].Channels.Count; j++)
				{
					if (!_groups[i].Channels[j].IsRead)
						return false;
				}
			}

			// Name entries count only when the table exists and name memory is supported.
			if (ChNameExpMem != null && _isChNameExpMemSupported)
			{
				if (ChNameExpMem.Count < chExpNeededDevices)
					return false;

				foreach (KeyValuePair<int, ChNameExp> chNameExp in ChNameExpMem)
				{
					if (chNameExp.Value == null)
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Picks the format from the text after the last dot, case-sensitive: "wdf" writes INI,
		/// "xwdf" writes XML, anything else writes nothing. A name whose only dot is its first
		/// character is also skipped.
		/// </summary>
		public void SaveToWDF(string fname)
		{
			string extension;
			int index = fname.LastIndexOf('.');
			if (index > 0)
			{
				extension = fname.Substring(index + 1);
				if (extension == "wdf")
					SaveToWDF(fname, 0, _groups.Count, 0, CH_NUM);
				if (extension == "xwdf")
					SaveToXWDF(fname, 0, _groups.Count, 0, CH_NUM);
			}
		}

		/// <summary>
		/// A count of -1 means all groups or CH_NUM channels; a range past the end throws before
		/// anything is written.
		/// </summary>
		public void SaveToWDF(string fname, int firstGr, int nGroups, int firstCh, int nChannels)
		{
			// Values are appended to the file section by section, and IniClose at the end finishes
			// the file.
			IniFile iniFile = new IniFile(fname);
			string strGroup;
			string strChHdr;
			string strDate;
			Byte tmp;
			int numGroups;
			int numCh;

			// Check out values
			if (nGroups == -1)
				numGroups = _groups.Count;
			else
				numGroups = nGroups;

			if (nChannels == -1)
				numCh = CH_NUM;
			else
				numCh = nChannels;

			// E.g. firstGr 30 with nGroups 20 on a 40-group memory gives 50 > 40 and throws.
			if (firstGr + numGroups > _groups.Count)
				throw new Exception("Invalid number of groups to read.");

			if (firstCh + numCh > CH_NUM)
				throw new Exception("Invalid number of channels to read.");

			//Write CH & NR names to [ByName] section
			if (ChNameExpMem.Count > 0)
			{
				strGroup = "BYNAME";
				// Looks up entries by position 0..Count-1 through the indexer, so the table must
				// hold consecutive keys from 0; the key written uses the entry's own Channel.
				for (int ch = firstCh; ch < firstCh + numCh && ch < ChNameExpMem.Count; ch++)
				{
					if (ch < ChNameExpMem.Count)
					{
						ChNameExp chNameExp = ChNameExpMem[ch];

						if (chNameExp != null)
						{
							strChHdr = string.Format("CH{0:D2}", chNameExp.Channel);

							iniFile.IniAppendValue(strGroup, strChHdr + "_NAME", chNameExp.Name);
							iniFile.IniAppendValue(strGroup, strChHdr + "_EXP", chNameExp.ExpanderName);
						}
						else
						{
							throw new Exception("Null channel name/exp index.");
						}
					}
					else
					{
						throw new Exception("Invalid channel name/exp index.");
					}
				}
			}

			// Write File info
			strGroup = "FILEINFO";
			// Date and time use the current culture's formats, so the text varies by machine.
			strDate = string.Format("{0} @ {1}", DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString());
			iniFile.IniAppendValue(strGroup, "DATE", strDate);

			// Write frequency, name, description and block level for every group/channel
			for (int gr = firstGr; gr < firstGr + numGroups; gr++)
			{
				// Write gr name and description
				if (Groups[gr].IsRead)
				{
					strGroup = string.Format("GROUP{0:D2}", gr);
					iniFile.IniAppendValue(strGroup, "NAME", Groups[gr].Name);
					iniFile.IniAppendValue(strGroup, "DESCRIPTION", Groups[gr].Descr);
					// The flags are written inverted: 0 means locked or hidden, 1 means not,
					// matching IsLocked and IsHidden when read back.
					tmp = Groups[gr].IsLocked ? (byte)0 : (byte)1;
					iniFile.IniAppendValue(strGroup, "LOCK", tmp.ToString());
					tmp = Groups[gr].IsHidden ? (byte)0 : (byte)1;
					iniFile.IniAppendValue(strGroup, "HIDDEN", tmp.ToString());

					// Write channels frequency, hide and lock states
					for (int ch = firstCh; ch < firstCh + numCh && ch < Groups[gr].Channels.Count; ch++)
					{
						// Only channels holding read data are written; ReadFromWDF leaves the
						// missing ones unread.
						if (Groups[gr].Channels[ch].IsRead)
						{
							strChHdr = string.Format("CH{0:D2}", ch);

							// Stored in thousands of Hz as a whole number; e.g. 470125400 Hz
							// becomes 470125.4 and is written as 470125, dropping the last 400 Hz.
							int val = (int)Math.Round(Groups[gr].Channels[ch].Freq / 1E3, 0);	// rounds the frequency to the nearest integer.
							iniFile.IniAppendValue(strGroup, strChHdr, string.Format("{0:D}", val));

							tmp = Groups[gr].Channels[ch].IsLocked ? (byte)0 : (byte)1;
							iniFile.IniAppendValue(strGroup, strChHdr + "_LOCK", tmp.ToString());

							tmp = Groups[gr].Channels[ch].IsHidden ? (byte)0 : (byte)1;
							iniFile.IniAppendValue(strGroup, strChHdr + "_HIDDEN", tmp.ToString());
						}
					}
				}
			}
			iniFile.IniClose();
		}

		/// <summary>
		/// Builds one FILEINFO element with Format 1 and a date, holding Frequencies, then Groups,
		/// then Channels, which is the layout ReadFromXWDF checks for.
		/// </summary>
		public void SaveToXWDF(string fname, int firstGr, int nGroups, int firstCh, int nChannels)
		{
			string strDate;
			int numGroups;
			int numCh;
			var doc = new XDocument();

			// Check out values
			if (nGroups == -1)
				numGroups = _groups.Count;
			else
				numGroups = nGroups;

			if (nChannels == -1)
				numCh = CH_NUM;
			else
				numCh = nChannels;

			if (firstGr + numGroups > _groups.Count)
				throw new Exception("Invalid number of groups to read.");

			if (firstCh + numCh > CH_NUM)
				throw new Exception("Invalid number of channels to read.");

			// Write file info
			strDate = string.Format("{0} @ {1}", DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString());

			// Write frequency, name, description and block level for every group/channel
			XElement fileInfox = new XElement("FILEINFO");
			fileInfox.Add(new XAttribute("Format", 1));
			fileInfox.Add(new XAttribute("Date", strDate));
			XElement freqsx = new XElement("Frequencies");
			// A FrequencyList is written for every group in range, read or not, but only read
			// channels get a Frequency entry.
			for (int gr = firstGr; gr < firstGr + numGroups; gr++)
			{
				XElement groupx = new XElement("FrequencyList");
				groupx.Add(new XAttribute("Index", gr.ToString()));

				for (int ch = firstCh; ch < firstCh + numCh && ch < Groups[gr].Channels.Count; ch++)
				{
					if (Groups[gr].Channels[ch].IsRead)
					{
						var chnx = new XElement("Frequency");
						chnx.Add(new XAttribute("Index", ch.ToString()));

						// We need Freq only with 3 decimals, to show it without decimals in the editor
						chnx.Add(new XAttribute("Freq", (Groups[gr].Channels[ch].Freq / 1E3).ToString("F3", CultureInfo.InvariantCulture)));
						// bool.ToString yields "True" or "False", which Convert.ToBoolean reads
						// back in ReadFromXWDF.
						chnx.Add(new XAttribute("Hidden", Groups[gr].Channels[ch].IsHidden.ToString()));
						chnx.Add(new XAttribute("Locked", Groups[gr].Channels[ch].IsLocked.ToString()));
						groupx.Add(chnx);
					}
				}
				freqsx.Add(groupx);
			}
			fileInfox.Add(freqsx);

			XElement groupsx = new XElement("Groups");
			for (int gr = firstGr; gr < firstGr + numGroups; gr++)
			{
				// Write gr name and description
				if (Groups[gr].IsRead)
				{
					var grx = new XElement("Group");
					grx.Add(new XAttribute("Index", gr.ToString()));
					grx.Add(new XAttribute("Hidden", Groups[gr].IsHidden.ToString()));
					grx.Add(new XAttribute("Locked", Groups[gr].IsLocked.ToString()));
					grx.Add(new XAttribute("Name", Groups[gr].Name));
					grx.Add(new XAttribute("Description", Groups[gr].Descr));
					groupsx.Add(grx);
				}
			}
			fileInfox.Add(groupsx);

			// Write CH & NR names
			if (ChNameExpMem != null && ChNameExpMem.Count > 0)
			{
				XElement channelsx = new XElement("Channels");
				// Unlike the INI writer, missing or null entries are skipped here instead of
				// throwing.
				for (int ch = firstCh; ch < firstCh + numCh && ch < ChNameExpMem.Count; ch++)
				{
					if (ChNameExpMem.ContainsKey(ch) && ChNameExpMem[ch] != null)
					{
						var chx = new XElement("Channel");
						chx.Add(new XAttribute("Index", ch.ToString()));
						chx.Add(new XAttribute("Name", ChNameExpMem[ch].Name));
						// The expander is stored as its numeric value, which ReadFromXWDF casts
						// back to NR.
						chx.Add(new XAttribute("NR", ((int)ChNameExpMem[ch].Expander).ToString()));
						chx.Add(new XAttribute("NR_Name", ChNameExpMem[ch].ExpanderName));
						channelsx.Add(chx);
					}
				}
				fileInfox.Add(channelsx);
			}

			doc.Add(fileInfox);

			// Any existing file is removed first, so the output fully replaces it.
			if (File.Exists(fname))
				File.Delete(fname);
			doc.Save(fname);
		}

		/// <summary>
		/// Builds a new memory of grCount groups by chCount channels and fills it from GROUPnn
		/// sections; groups go through SetFromFile, so a group with all four values empty stays
		/// unread.
		/// </summary>
		public static ChMem ReadFromWDF(string fname, int grCount, int chCount)
		{
			if (!File.Exists(fname))
				throw new Exception(string.Format("File '{0}' doesn't exist.", fname));	//No file

			ChMem r;
			string hdr;
			string hddr_chname;
			string strGroupName;
			string strName;
			string strDescription;
			double freq;


			IniFile iniFile = new IniFile(fname);
			r = new ChMem(grCount, chCount);
			for (int gr = 0; gr < grCount; gr++)
			{
				hdr = string.Format("GROUP{0:D2}", gr);
				strGroupName = iniFile.IniReadValue(hdr, "NAME");
				strDescription = iniFile.IniReadValue(hdr, "DESCRIPTION");
				r.Groups[gr].SetFromFile(strGroupName, iniFile.IniReadValue(hdr, "HIDDEN"),
										 iniFile.IniReadValue(hdr, "LOCK"), strDescription);
				for (int ch = 0; ch < chCount; ch++)
				{
					hddr_chname = string.Format("CH{0:D2}", ch);
					var freq_val = iniFile.IniReadValue(hdr, hddr_chname);
					// A lock or hidden value other than "0" reads as false, so a channel with no
					// such entry comes back unlocked and visible.
					r.Groups[gr].Channels[ch].IsLocked = IsLocked(iniFile.IniReadValue(hdr, hddr_chname + "_LOCK"));
					r.Groups[gr].Channels[ch].IsHidden = IsHidden(iniFile.IniReadValue(hdr, hddr_chname + "_HIDDEN"));

					// Only a non-empty frequency sets Freq, and through its setter marks the
					// channel read; channels without one stay unread at 0 Hz.
					if (!string.IsNullOrEmpty(freq_val))
					{
						// Parsed in the current culture; "470125" becomes 470125 and is scaled to
						// 470125000 Hz.
						freq = Convert.ToDouble(freq_val);
						r.Groups[gr].Channels[ch].Freq = (int)(freq * 1E3);

					}

				}

				// Read channel names
				hdr = "BYNAME";
				r.ChNameExpMem.Clear();
				for (int ch = 0; ch < chCount; ch++)
				{
					hddr_chname = string.Format("CH{0:D2}", ch);
					strName = iniFile.IniReadValue(hdr, hddr_chname + "_NAME");
					if (strName != "")
					{
						iniFile.IniReadValue(hdr, hddr_chname + "_EXP");
					}
				}
			}
			return r;
		}

		/// <summary>
		/// Rebuilds a memory of grCount groups by chCount channels from XML; the file is opened
		/// read-only and can be shared with other readers while loading.
		/// </summary>
		public static ChMem ReadFromXWDF(string fname, int grCount, int chCount)
		{
			if (!File.Exists(fname))
				throw new Exception(string.Format("File '{0}' doesn't exist.", fname));    //No file

			ChMem r;
			XElement fileInfoElem;
			double freq;
			XAttribute version;

			using (var reader = new StreamReader(new FileStream(fname, FileMode.Open, FileAccess.Read, FileShare.Read)))
			{
				fileInfoElem = XDocument.Load(reader).Element("FILEINFO");
			}
			// Throws unless the root is FILEINFO with a Format attribute equal to "1".
			if (fileInfoElem == null ||
				(version = fileInfoElem.Attribute("Format")) == null ||
				(version.Value != "1"))
			{
				throw new Exception("File format not correct!");
			}

			r = new ChMem(grCount, chCount);

			// Parse group info
			var groupsElem = fileInfoElem.Element("Groups");
			if (groupsElem != null)
			{
				foreach (var grpElem in groupsElem.Elements("Group"))
				{
					var itemAttributes = grpElem.Attributes();
					if (itemAttributes != null)
					{
						int gr = -1;
						// A group missing Hidden or Locked attributes defaults to hidden and
						// locked.
						bool hidden = true;
						bool locked = true;
						string grp_name = "";
						string grp_descr = "";
						foreach (var item in itemAttributes)
						{
							if (item != null)
							{
								switch (item.Name.LocalName)
								{
									case "Index":
										gr = Convert.ToInt32(item.Value);
										break;

									case "Hidden":
										hidden = Convert.ToBoolean(item.Value);
										break;

									case "Locked":
										locked = Convert.ToBoolean(item.Value);
										break;

									case "Name":
										grp_name = item.Value;
										break;
									case "Description":
										grp_descr = item.Value;
										break;
									default:
										break;
								}
							}
						}
						// Group indices outside 0..grCount-1 are ignored without error.
						if (gr >= 0 && gr < r.Groups.Count)
						{
							// SetFromFile expects file strings, so each bool is turned back into
							// the inverted code: true becomes "0".
							r.Groups[gr].SetFromFile(grp_name, (hidden ? "0" : "1"), (locked ? "0" : "1"), grp_descr);
						}
					}
				}
			}

			// Parse Channels info
			var chNamesElem = fileInfoElem.Element("Channels");
			if (chNamesElem != null)
			{
				foreach (var chElem in chNamesElem.Elements("Channel"))
				{
					var itemAttributes = chElem.Attributes();
					if (itemAttributes != null)
					{
						int chn = -1;
						string ch_name = "";
						// Missing attributes give an empty name and NR.A_NONE; a missing NR_Name
						// is filled from WDevice.GetNrName.
						NR ch_nr = NR.A_NONE;
						string ch_nr_name = null;
						foreach (var item in itemAttributes)
						{
							if (item != null)
							{
								switch (item.Name.LocalName)
								{
									case "Index":
										chn = Convert.ToInt32(item.Value);
										break;

									case "Name":
										ch_name = item.Value;
										break;

									case "NR":
										ch_nr = (NR)int.Parse(item.Value);
										break;

									case "NR_Name":
										ch_nr_name = item.Value;
										break;
									default:
										break;
								}
							}
						}
						if (chn >= 0)
						{
							if (ch_nr_name == null)
							{
								ch_nr_name = WDevice.GetNrName(ch_nr);
							}

							// A repeated channel index replaces the earlier entry, so the last one
							// in the file wins; no upper bound is checked on the index.
							if (r.ChNameExpMem.ContainsKey(chn))
                            {
								r.ChNameExpMem[chn] = new ChNameExp(chn, ch_name, (byte)ch_nr, ch_nr_name);
							}
							else
                            {
								r.ChNameExpMem.Add(chn, new ChNameExp(chn, ch_name, (byte)ch_nr, ch_nr_name));
							}
						}
					}
				}
			}

			// Parse Frequency values for every group/channel
			var freqsElem = fileInfoElem.Element("Frequencies");
			if (freqsElem != null)
			{
				foreach (var freqGroupElem in freqsElem.Elements("FrequencyList"))
				{
					// Find group.
					var groupAttributes = freqGroupElem.Attributes();
					if (groupAttributes != null)
					{
						int gr = -1;
						foreach (var item in groupAttributes)
						{
							if (item != null && item.Name.LocalName == "Index")
							{
								gr = Convert.ToInt32(item.Value);
							}
						}
						// Frequency lists whose group index is missing or out of range are
						// skipped.
						if (gr >= 0 && gr < r.Groups.Count)
						{
							// Parse group channels
							foreach (var freqChYElem in freqGroupElem.Elements("Frequency"))
							{
								// Find channel
								var chAttributes = freqChYElem.Attributes();
								if (chAttributes != null)
								{
									int ch = -1;
									// Channel flags default to hidden and locked when the
									// attributes are missing.
									bool hidden = true;
									bool locked = true;
									string freq_str = "";
									foreach (var item in chAttributes)
									{
										if (item != null)
										{
											switch (item.Name.LocalName)
											{
												case "Index":
													ch = Convert.ToInt32(item.Value);
													break;

												case "Freq":
													freq_str = item.Value;
													break;

												case "Hidden":
													hidden = Convert.ToBoolean(item.Value);
													break;

												case "Locked":
													locked = Convert.ToBoolean(item.Value);
													break;

												default:
													break;
											}
										}
									}
									// Bounds come from group 0, which is valid because every group
									// here was built with chCount channels.
									if (ch >= 0 && ch < r.Groups[0].Channels.Count)
									{
										r.Groups[gr].Channels[ch].IsHidden = hidden;
										r.Groups[gr].Channels[ch].IsLocked = locked;
										// A Frequency element with no Freq attribute leaves
										// freq_str empty, and this conversion throws
										// FormatException.
										freq = Convert.ToDouble(freq_str, CultureInfo.InvariantCulture);
										// "470125.400" times 1000 gives about 470125400 Hz; the
										// cast drops any fraction, and the setter marks the
										// channel read.
										r.Groups[gr].Channels[ch].Freq = (int)(freq * 1E3);
									}
								}
							}
						}
					}
				}
			}

			return r;
		}

		/// <summary>
		/// Checks every read channel in order: below minimum, above maximum, then not a multiple of
		/// pllStep. A failing channel is marked unread if avoidToWrite, else clamped and hidden if
		/// hideFreq, else the method throws. It returns true whenever it does not throw, and a
		/// pllStep of 0 raises DivideByZeroException.
		/// </summary>
		public bool Validate(float minFreqHz, float maxFreqHz, int pllStep, bool avoidToWrite = false, bool hideFreq = false)
		{
			for (int gr = 0; gr < Groups.Count; gr++)
			{
				for (int ch = 0; ch < Groups[gr].Channels.Count; ch++)
				{
					if (Groups[gr].Channels[ch].IsRead)
					{
						int freq = Groups[gr].Channels[ch].Freq;

						if (freq < minFreqHz)
						{
							if (avoidToWrite)
							{
								// Clearing IsRead makes the savers skip the channel.
								Groups[gr].Channels[ch].IsRead = false;
							}
							else if (hideFreq)
							{
								// With min 470000000 Hz, a channel at 469900000 Hz is moved to
								// 470000000 Hz and hidden.
								Groups[gr].Channels[ch].Freq = (int)minFreqHz;
								freq = (int)minFreqHz;
								Groups[gr].Channels[ch].IsHidden = true;
							}
							else
							{
								throw new Exception(string.Format("GR[{0}] - CH[{1}]: frequency ({2} Hz) lower than minimum ({3} Hz)",
									gr, ch, freq, (int)minFreqHz));
							}
						}
						else if (freq > maxFreqHz)
						{
							if (avoidToWrite)
							{
								Groups[gr].Channels[ch].IsRead = false;
							}
							else if (hideFreq)
							{
								Groups[gr].Channels[ch].Freq = (int)maxFreqHz;
								freq = (int)maxFreqHz;
								Groups[gr].Channels[ch].IsHidden = true;
							}
							else
							{
								throw new Exception(string.Format("GR[{0}] - CH[{1}]: frequency ({2} Hz) greater than maximum ({3} Hz)",
									gr, ch, freq, (int)maxFreqHz));
							}
						}
						else if (freq % pllStep != 0)
						{
							if (avoidToWrite)
							{
								Groups[gr].Channels[ch].IsRead = false;
							}
							else if (hideFreq)
							{
								// A channel off the PLL step keeps its frequency and is only
								// hidden.
								Groups[gr].Channels[ch].IsHidden = true;
							}
							else
							{
								throw new Exception(string.Format("GR[{0}] - CH[{1}]: invalid frequency for PLL step ({2} Hz)",
									gr, ch, pllStep));
							}
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Decodes the inverted file code: "0" is hidden, "1" is not, and any other text, including
		/// empty, reads as not hidden. IsLocked below uses the same code.
		/// </summary>
		public static bool IsHidden(string str)
		{
			bool r = false;
			switch (str)
			{
				case "0":
					r = true;
					break;

				case "1":
					r = false;
					break;
			}
			return r;
		}

		public static bool IsLocked(string str)
		{
			bool r = false;
			switch (str)
			{
				case "0":
					r = true;
					break;

				case "1":
					r = false;
					break;
			}
			return r;
		}

		/// <summary>
		/// Ordinary indices report their group's flag, and the sync and free indices always count
		/// as visible. Any other index, or any exception, reports hidden.
		/// </summary>
		public bool IsGroupHidden(int gr)
		{
			try
			{
				if (gr >= 0 && gr < Groups.Count)
					return Groups[gr].IsHidden;
				else if (gr == SyncGroupIndex || gr == FreeGroupIndex)
					return false;
			}
			catch
			{
			}
			return true;
		}

		/// <summary>
		/// For a visible group, sync and free channels count as visible and in-range channels
		/// report their own flag. Otherwise the group's own state decides, so an out-of-range
		/// channel of a visible group reports not hidden, while a hidden group hides all its
		/// channels.
		/// </summary>
		public bool IsChannelHidden(int gr, int ch)
		{
			try
			{
				if (IsGroupHidden(gr) == false)
				{
					if (gr == SyncGroupIndex)
						return false;
					else if (gr == FreeGroupIndex)
						return false;
					else if (ch >= 0 && ch < ChannelsNum)
						return Groups[gr].Channels[ch].IsHidden;
				}

				if (gr >= 0 && gr < Groups.Count)
					return Groups[gr].IsHidden;
				else if (gr == SyncGroupIndex || gr == FreeGroupIndex)
					return false;
			}
			catch
			{
			}
			return true;
		}

		/// <summary>
		/// Callers get the live list, so changes to it change this memory.
		/// </summary>
		public List<Group> Groups => _groups;

		public bool IsChNameExpMemSupported
        {
			set { _isChNameExpMemSupported = value; }
			get { return _isChNameExpMemSupported; }
        }

		#region Channel
		/// <summary>
		/// Uses the same bit layout as Group: bit 0x01 set means visible and bit 0x02 set means
		/// unlocked.
		/// </summary>
		public class Channel : ModelBase
		{
			public const byte FREE_FLAGS = (byte)(Group.GroupFlags.Visible | Group.GroupFlags.Unlocked);

			public int Index { get; private set; }
			private byte _flags;
			public byte Flags
			{
				// Change notices for IsLocked and IsHidden are raised only when Set reports that
				// the flags actually changed.
				private set { if (Set(ref _flags, value)) { OnPropertyChanged(nameof(IsLocked)); OnPropertyChanged(nameof(IsHidden)); } }
				get { return _flags; }
			}

			private int _frequency;
			public int Freq
			{
				// Any assignment, including 0, marks the channel read, so code that needs an
				// unread channel must clear IsRead after setting Freq.
				set { Set(ref _frequency, value); IsRead = true; }
				get { return _frequency; }
			}

			private bool _read;
			public bool IsRead
			{
				set { Set(ref _read, value); }
				get { return _read; }
			}

			/// <summary>
			/// Flags restored by Reset, set once at construction.
			/// </summary>
			private readonly byte _defaultFlags;

			public bool IsHidden
			{
				// Hidden means the Visible bit is clear; flags 0x02 give a hidden, unlocked
				// channel.
				get { return (Flags & (byte)Group.GroupFlags.Visible) == 0; }
				set
				{
					if (value)
						Flags &= (byte)~Group.GroupFlags.Visible;
					else
						Flags |= (byte)Group.GroupFlags.Visible;
				}
			}

			public bool IsLocked
			{
				get { return (Flags & (byte)Group.GroupFlags.Unlocked) == 0; }
				set
				{
					if (value)
						Flags &= (byte)~Group.GroupFlags.Unlocked;
					else
						Flags |= (byte)Group.GroupFlags.Unlocked;
				}
			}

			/// <summary>
			/// Builds a channel that already holds data and is marked read.
			/// </summary>
			public Channel(int index, byte flags, int freq, byte defaultFlags = FREE_FLAGS)
			{
				Index = index;
				_defaultFlags = defaultFlags;
				Flags = flags;
				Freq = freq;
				IsRead = true;
			}

			/// <summary>
			/// Builds an empty channel: default flags, 0 Hz, unread.
			/// </summary>
			public Channel(int index, byte defaultFlags)
			{
				Index = index;
				_defaultFlags = defaultFlags;

				Reset();
			}

			internal void Reset()
			{
				Flags = _defaultFlags;
				Freq = 0;
				// Must follow the Freq assignment, whose setter would otherwise leave the channel
				// marked read.
				IsRead = false;
			}

			internal void SetPayload(byte flags, int frequency)
			{
				Flags = flags;
				Freq = frequency;
				IsRead = true;
			}
		}
		#endregion

		#region Group
		/// <summary>
		/// Header of a group plus its channel list; NAME_SIZE and DESCR_SIZE are the byte lengths
		/// of the name and description fields in device payloads.
		/// </summary>
		public class Group : ModelBase
		{
			public const int NAME_SIZE = 8;
			public const int DESCR_SIZE = 32;

			public int Index { get; private set; }

			private byte _flags;
			public byte Flags
			{
				private set { if (Set(ref _flags, value)) { OnPropertyChanged(nameof(IsLocked)); OnPropertyChanged(nameof(IsHidden)); } }
				get { return _flags; }
			}
			private string _name;
			public string Name
			{
				set { Set(ref _name, value); }
				get { return _name; }
			}
			private string _descr;
			public string Descr
			{
				set { Set(ref _descr, value); }
				get { return _descr; }
			}
			private bool _read;
			public bool IsRead
			{
				set { Set(ref _read, value); }
				get { return _read; }
			}
			public List<Channel> Channels { get; private set; }

			/// <summary>
			/// Flags restored by Reset; the constructor also hands them to every channel it
			/// creates.
			/// </summary>
			private byte _defautFlags;

			public bool IsHidden
			{
				get { return (Flags & (byte)GroupFlags.Visible) == 0; }
				set
				{
					if (value)
						Flags &= (byte)~GroupFlags.Visible;
					else
						Flags |= (byte)GroupFlags.Visible;
				}
			}

			public bool IsLocked
			{
				get { return (Flags & (byte)GroupFlags.Unlocked) == 0; }
				set
				{
					if (value)
						Flags &= (byte)~GroupFlags.Unlocked;
					else
						Flags |= (byte)GroupFlags.Unlocked;
				}
			}

			/// <summary>
			/// Resets only the group header; channels are reset separately, as in Clear.
			/// </summary>
			private void Reset()
			{
				IsRead = false;
				Flags = _defautFlags;
				Name = "";
				Descr = "";
			}

			public Group(int index, int nChannels, byte defaultFlags = (byte)(GroupFlags.Visible | GroupFlags.Unlocked))
			{
				Index = index;
				_defautFlags = defaultFlags;
				Reset();

				Channels = new List<Channel>(nChannels);
				for (int i = 0; i < nChannels; i++)
				{
					Channels.Add(new Channel(i, defaultFlags));
				}
			}

			/// <summary>
			/// Payload layout: byte 1 holds flags, bytes 2..9 the name, and bytes 10..41 the
			/// description when data is longer than 10 bytes. Each text field ends at its first
			/// zero byte or its size, each byte maps to one char, and trailing spaces are trimmed.
			/// A buffer shorter than 42 bytes needs a zero byte inside the description before its
			/// end.
			/// </summary>
			public void SetHeaderFromPayload(Byte[] data)
			{
				Flags = data[1];
				var tmp = new char[NAME_SIZE];
				int size = 0;
				for (int i = 0; i < tmp.Length; i++)
				{
					tmp[i] = (char)data[2 + i];
					if (tmp[i] == (char)0)
						break;
					size++;
				}
				// E.g. name bytes for "MAIN  " followed by a zero give "MAIN".
				Name = new string(tmp, 0, size).TrimEnd();

				if (data.Length > (NAME_SIZE + 2))
				{
					char[] tmp_description = new char[DESCR_SIZE];
					size = 0;

					for (int i = 0; i < tmp_description.Length; i++)
					{
						tmp_description[i] = (char)data[2 + NAME_SIZE + i];
						if (tmp_description[i] == (char)0)
							break;
						size++;
					}

					Descr = new string(tmp_description, 0, size).TrimEnd();
				}
				else
				{
					Descr = "";
				}

				IsRead = true;
			}

			/// <summary>
			/// Same flags and name layout as SetHeaderFromPayload, but this payload carries no
			/// description, so Descr is cleared.
			/// </summary>
			public void SetHeaderFromNetv1Payload(Byte[] data)
			{
				Flags = data[1];
				var tmp = new char[NAME_SIZE];
				int size = 0;
				for (int i = 0; i < tmp.Length; i++)
				{
					tmp[i] = (char)data[2 + i];
					if (tmp[i] == (char)0)
						break;
					size++;
				}
				Name = new string(tmp, 0, size).TrimEnd();
				Descr = "";

				IsRead = true;
			}

			/// <summary>
			/// Takes the inverted file codes; all four values empty means the group is absent, so
			/// it stays unread with its flags untouched. An empty hidden or locked value keeps the
			/// current flag.
			/// </summary>
			public void SetFromFile(string name, string hidded, string locked, string descr)
			{
				// Check if group doesn't exist/is blank.
				if (name == "" && hidded == "" && locked == "" && descr == "")
				{
					IsRead = false;
					return;
				}
				Name = name;
				Descr = descr;
				if (hidded != "") { IsHidden = ChMem.IsHidden(hidded); }
				if (locked != "") { IsLocked = ChMem.IsLocked(locked); }
				IsRead = true;
			}

			/// <summary>
			/// Check if all the channels are locked.
			/// </summary>
			/// <returns></returns>
			public bool AllChannelsLocked()
			{
				for (int i = 0; i < Channels.Count; i++)
				{
					if (!Channels[i].IsLocked)
						return false;
				}
				return true;
			}

			/// <summary>
			/// Check if all the channels are hidden.
			/// </summary>
			/// <returns></returns>
			public bool AllChannelsHidden()
			{
				for (int i = 0; i < Channels.Count; i++)
				{
					if (!Channels[i].IsHidden)
						return false;
				}
				return true;
			}

			/// <summary>
			/// Clears the channel and group information.
			/// </summary>
			public void Clear(int firstCh, int nCh)
			{
				// Throws if the range runs past the last channel; channels outside the range keep
				// their data, while the group header is always reset.
				if (firstCh + nCh > Channels.Count)
					throw new Exception("Invalid number of channels to clear.");

				Reset();
				for (int i = firstCh; i < firstCh + nCh; i++)
					Channels[i].Reset();
			}

			/// <summary>
			/// Both bits describe the permissive state, so a value of 0 means hidden and locked.
			/// </summary>
			[Flags]
			internal enum GroupFlags : byte
			{
				Visible = 0x01,
				Unlocked = 0x02,
			}
		}
		#endregion

		/// <summary>
		/// Frequency limits for a device; FrequencyDecimals is 3 when the step is a whole number of
		/// kHz and 5 otherwise, e.g. 25000 Hz gives 3 and 12500 Hz gives 5.
		/// </summary>
		public class ValidationData
		{
			public List<FreqRange> Ranges;

			public int MinFreqHz { get; private set; }
			public int MaxFreqHz { get; private set; }
			public int PllSteHz { get; private set; }
			public int FrequencyDecimals { get; private set; }

			public ValidationData(int minFreqHz, int maxFreqHz, int pllStepHz, List<FreqRange> ranges = null)
			{
				this.MinFreqHz = minFreqHz;
				this.MaxFreqHz = maxFreqHz;
				this.PllSteHz = pllStepHz;
				this.Ranges = ranges;
				FrequencyDecimals = PllSteHz % 1000 == 0 ? 3 : 5;
			}

			public bool IsFrequencyValid(int freqHz)
			{
				// A non-empty range list replaces the min/max test, and a frequency passes if any
				// range accepts it; a null or empty list falls back to the inclusive min..max
				// check.
				if (Ranges != null && Ranges.Count > 0)
				{
					foreach (FreqRange range in Ranges)
					{
						if (range.IsFreqInRange(freqHz)) return true;

					}
					return false;
				}

				return MinFreqHz <= freqHz && freqHz <= MaxFreqHz;
			}

			public bool IsFrequencyMultipleOfStep(int freqHz)
			{
				// A step of 0 raises DivideByZeroException.
				return (freqHz % PllSteHz) == 0;
			}
		}

		/// <summary>
		/// Name and expander of one channel; NETv2_NAME_LEN and NETv21_NAME_LEN are name field
		/// lengths passed in as nameLength.
		/// </summary>
		public class ChNameExp
		{
			public const int NETv2_NAME_LEN = 8;
			public const int NETv21_NAME_LEN = 12;

			public int Channel { get; private set; }
			public string Name { get; set; }
			public byte Expander { get; private set; }
			public string ExpanderName { get; set; }

			public ChNameExp(int channel, string name, byte expander, string expanderName)
			{
				this.Channel = channel;
				this.Name = name;
				this.Expander = expander;
				this.ExpanderName = expanderName;
			}

			/// <summary>
			/// Layout from index: one channel byte, nameLength name bytes ending at the first zero,
			/// then the expander byte. With index 4 and nameLength 8, the channel is byte 4, the
			/// name bytes 5..12 and the expander byte 13.
			/// </summary>
			public static ChNameExp CreateFromPayload(Byte[] data, int index, int nameLength)
			{
				try
				{
					char[] chars = new char[nameLength];

					int i;
					int chIndx = data[index++];
					// Computed after index moves past the channel byte, so the expander offset
					// does not depend on where the name ends.
					int nrIndx = index + nameLength;

					for (i = 0; i < chars.Length; i++)
					{
						chars[i] = (char)data[index++];
						if (chars[i] == (char)0)
							break;
					}
					string strChName = new string(chars, 0, i);
					strChName = strChName.TrimEnd();

					// Read expander
					NR nr = (NR)data[nrIndx];
					string NrName = string.Empty;
					// A failed name lookup leaves ExpanderName empty instead of failing the whole
					// decode.
					try
					{
						NrName = WDevice.GetNrName(nr);
					}
					catch { }

					return new ChNameExp(chIndx, strChName, (byte)nr, NrName);
				}
				catch (Exception ex)
				{
					throw new Exception("Error while creating ChNameExp from payload.", ex);
				}
			}

			/// <summary>
			/// Same layout as CreateFromPayload, but updates this entry in place.
			/// </summary>
			public void SetFromPayload(Byte[] data, int index, int nameLength)
			{
				try
				{
					char[] chars = new char[nameLength];

					int i;
					int chIndx = data[index++];
					int nrIndx = index + nameLength;

					for (i = 0; i < chars.Length; i++)
					{
						chars[i] = (char)data[index++];
						if (chars[i] == (char)0)
							break;
					}
					string strChName = new string(chars, 0, i);
					strChName = strChName.TrimEnd();

					// Read expander
					byte nr = data[nrIndx];

					Channel = chIndx;
					Name = strChName;
					Expander = nr;

					string NrName = string.Empty;
					try
					{
						NrName = WDevice.GetNrName((NR)nr);
					}
					catch { }

					ExpanderName = NrName;
				}
				catch (Exception ex)
				{
					throw new Exception("Error while setting ChNameExp from payload.", ex);
				}
			}
		}
	}
}
