/*
 * Declares the channel memory contracts. IChMemMgr reads and writes channel memory from a file,
 * from a group and channel range, or in full, and reports through RdDone, WrDone and Failed while
 * Running. IChMemMgrEx adds the extended feature level and companders keyed by byte.
 * IChMemProcessor is the lower layer of per-group and per-channel read and write commands, plus
 * OnActivity for progress as a percentage and message.
 */
using System;
using System.Collections.Generic;

namespace SeldeVo
{
	public enum ChMemReadMode
	{
		SingleCh,
		MultipleCh,
		FlullGr
	};

	public enum ChMemExtendedFeature
	{
		/// <summary>
		/// Values start at 1, so a zero value of this type matches no named feature.
		/// </summary>
		Compander = 1,
		CompanderAndChMod = 2
	}

	public interface IChMemMgrEx : IChMemMgr
	{
		ChMemExtendedFeature ChMemExtFeature { get; }
		Dictionary<byte, String> SupportedCompanders { get; }
	}

	public interface IChMemMgr
	{
		event ActivityDoneEventHandler RdDone;
		event ActivityDoneEventHandler WrDone;
		event EventHandler Failed;

		bool WriteChMem(ChMem chMem, bool All = true);
		bool WriteChMem(string file, bool All = true);
		bool WriteChChNamesExp(Dictionary<int, ChMem.ChNameExp> chNamesExp);

		bool ReadChMem(string file, bool All = true);
		bool ReadChMem(int firstGr, int nGroups, int firstCh, int nChannels, bool All = true);
		bool ReadChMem(bool All = true);
		bool ReadChNamesExp();
		bool ReadChNamesExp(int firstCh, int nChannels);

		ChMem ChMem { get; }
		bool Running { get; }
		bool IsChNameExpSupported { get; }
		bool IsChCompanderSupported { get; }
		ChMem.ValidationData ChMemValidationData { get; }
		int SyncGroup { get; }
	}

	public interface IChMemProcessor
	{
		List<ITunableChannel> TunableChannels { get; }

		void SendCmd_WriteGrHeader(int gr, bool locked, bool hidden, string name, string descr);
		void SendCmd_ReadGrHeader(int gr);
		void SendCmd_ReadCh(int gr, int ch);
		void SendCmd_ReadNCh(int gr, int ch);
		void SendCmd_ReadChNameExp(int ch);
		void SendCmd_WriteCh(int gr, int ch, byte flags, double freq);

		void SendCmd_WriteChNameExp(int ch, string name, byte nr);
		void OnActivity(int percentage, string msg);
	}
}
