/*
 * Immutable description of a receiver type, pairing a display name with its receiver code, mode
 * id, display order and basic-menu flag.
 */
using SeldeVo.MTK952.Mode;

namespace SeldeVo.MTK952
{
	/// <summary>
	/// Represents an available or loadable receiver in MRK module.
	/// </summary>
	public class Receiver
	{
		public string Name { get; private set; }
		public ReceiverCode ReceiverCode { get; private set; }
		public Mode.Mode.CodeId Mode { get; private set; }
		public bool IsBasicMenu { get; private set; }
		public int ViewOrder { get; private set; }

		public Receiver(string name, ReceiverCode receiverCode, Mode.Mode.CodeId mode, int viewOrder, bool isBasicMenu = false)
		{
			// Only the name is validated; a null name throws ArgumentNullException.
			Name = name ?? throw new System.ArgumentNullException("name");
			ReceiverCode = receiverCode;
			Mode = mode;
			ViewOrder = viewOrder;
			IsBasicMenu = isBasicMenu;
		}
	}
}
