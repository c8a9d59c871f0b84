/*
 * Decodes a 32-byte bitmap of loadable receivers into LoadableReceivers. Each bit stands for one
 * receiver code, counted from bit 0 of the first byte. Every set bit is looked up in the static
 * AvailableReceivers catalog, which the static constructor builds once. Matches are appended in
 * ascending code order, and set bits with no catalog entry are skipped.
 */
using System.Collections.Generic;
using System.Linq;
using SeldeVo.MTK952.Mode;

namespace SeldeVo.MTK952
{
	public class Receivers : DeviceData, ISetFromPayload
	{
		#region [Constants]
		/// <summary>
		/// 32 bytes of 8 bits each cover receiver codes 0 through 255.
		/// </summary>
		private const int ENUM_PAYLOAD_SIZE = 32;
		#endregion
		#region [Properties]
		/// <summary>
		/// All available receiver codes are listed in an array of receivers.
		/// </summary>
		internal static List<Receiver> AvailableReceivers { get; private set; }
		/// <summary>
		/// Array of loadable receivers in an MRK.The module is loaded with the Loadable Receivers
		/// Command.Valid numbers range from 0 to 255. For valid protocol numbers, see section 2.1
		/// </summary>
		public List<Receiver> LoadableReceivers { get; private set; }
		#endregion

		public Receivers(WDevice.Endianness endianness) : base(endianness)
		{
			LoadableReceivers = new List<Receiver>();
		}

		public void SetFromPayload(byte[] data, int index)
		{
			if (data == null)
				throw new Norberio.Common.Exceptions.MsgPayloadSizeException("Receivers: null payload data.");

			// Size is counted from index, so bytes before index are ignored and nothing past index
			// + 32 is read.
			if (data.Length - index < ENUM_PAYLOAD_SIZE)
				throw new Norberio.Common.Exceptions.MsgPayloadSizeException("Receivers: invalid payload size.");

			// Runs across all bytes and advances for every bit, set or not, so it always equals
			// byte offset times 8 plus bit number.
			int code = 0; //receiver code
			
			// Cleared only after both checks pass, so a rejected payload leaves the previous list
			// intact.
			LoadableReceivers.Clear();
			System.Console.WriteLine("LoadableReceivers.Clear()");
            
			foreach (byte b in data.Skip(index).Take(ENUM_PAYLOAD_SIZE))
			{
				for (int i = 0; i < 8; i++)
				{
					// Bits are tested least significant first; for example, a second byte of 0x05
					// sets bits 0 and 2, giving codes 8 and 10.
					int position = 1 << i;
					if((b & position) == position)
					{
						// Matches on the receiver code cast to int; FirstOrDefault returns the
						// first catalog entry with that code, or null when none exists.
						Receiver receiver = AvailableReceivers.FirstOrDefault(x => (int)x.ReceiverCode == code);
						
						if (receiver != null)
						{
							LoadableReceivers.Add(receiver);
							System.Console.WriteLine("Added receiver " + receiver.Name);
						}
					}
					code++;
				}
			}
		}

		/// <summary>
		/// Runs once before the first use of Receivers. The first eight entries pass true for
		/// IsBasicMenu and the rest default to false, while ViewOrder follows list position from 0
		/// to 25.
		/// </summary>
		static Receivers()
		{
			AvailableReceivers = new List<Receiver>()
			{
				new Receiver("MPRx0-IEM ST", ReceiverCode.MPR50_IEM_ST, Mode.Mode.CodeId.ENS_ST, 0, true),
				new Receiver("MPRx0-IEM IFB", ReceiverCode.MPR50_IEM_IFB, Mode.Mode.CodeId.ENS_IFB, 1, true),
				new Receiver("MPR50-IFB ENS-IFB", ReceiverCode.MPR50_IFB_ENS_NB, Mode.Mode.CodeId.ENS_IFB, 2, true),
				new Receiver("MPR50-IFB ENS-WB", ReceiverCode.MPR50_IFB_ENS_WB, Mode.Mode.CodeId.ENS, 3, true),
				new Receiver("MPR30-IEM ST", ReceiverCode.MPR30_IEM_ST, Mode.Mode.CodeId.ENR_ST, 4, true),
				new Receiver("MPR30-IEM ENR-WB", ReceiverCode.MPR30_IFB_ENR_WB, Mode.Mode.CodeId.IFB, 5, true),
				new Receiver("SR ST", ReceiverCode.SR_ST, Mode.Mode.CodeId.SR_ST, 6, true),
				new Receiver("EVO ST", ReceiverCode.EVO_ST, Mode.Mode.CodeId.EVO_ST, 7, true),
				new Receiver("MPRx0-IEM ST L.L.", ReceiverCode.MPR50_IEM_ST_LL, Mode.Mode.CodeId.ENL_ST, 8),
				new Receiver("MPR60 3ch-IFB", ReceiverCode.MPR60_AFDMA, Mode.Mode.CodeId.AFDMA, 9),
				new Receiver("RPU500 NB", ReceiverCode.RPU500_NB, Mode.Mode.CodeId.ENS_NB, 10),
				new Receiver("RPU500 50K", ReceiverCode.RPU500_50K, Mode.Mode.CodeId.COM_ENS_50K, 11),
				new Receiver("RPU500 25K", ReceiverCode.RPU500_25K, Mode.Mode.CodeId.COM_ENS_25K, 12),
				new Receiver("RPU500 12K5", ReceiverCode.RPU500_12K5, Mode.Mode.CodeId.COM_ENS_12K5, 13),
				new Receiver("COM-Wisy 50K", ReceiverCode.COM_WISY_50K, Mode.Mode.CodeId.COM_WISY_50K, 14),
				new Receiver("COM-Wisy 25K", ReceiverCode.COM_WISY_25K, Mode.Mode.CodeId.COM_WISY_25K, 15),
				new Receiver("COM-Wisy 20K", ReceiverCode.COM_WISY_20K, Mode.Mode.CodeId.COM_WISY_20K, 16),
				new Receiver("COM-Wisy 12K5", ReceiverCode.COM_WISY_12K5, Mode.Mode.CodeId.COM_WISY_12K5, 17),
				new Receiver("MOTO-ZDF", ReceiverCode.MOTO_ZDF, Mode.Mode.CodeId.MOTO_ZDF, 18),
				new Receiver("OVL", ReceiverCode.OVL, Mode.Mode.CodeId.OVL, 19),
				new Receiver("NONE-d50", ReceiverCode.NONE_d50, Mode.Mode.CodeId.NONE_d50, 20),
				new Receiver("NONE-d75", ReceiverCode.NONE_d75, Mode.Mode.CodeId.NONE_d75, 21),
				new Receiver("MRK980 ENS-WB", ReceiverCode.MRK980_ENS_WB, Mode.Mode.CodeId.ENS, 22),
				new Receiver("MRK980 ENS-NB", ReceiverCode.MRK980_ENS_NB, Mode.Mode.CodeId.ENS_NB, 23),
				new Receiver("EVO MONO", ReceiverCode.EVO_MONO, Mode.Mode.CodeId.EVO, 24),
				new Receiver("SEN MONO", ReceiverCode.SEN_MONO, Mode.Mode.CodeId.SEN, 25),
            };
		}
	}
}
