/*
 * Contract for a background reader that is started, stopped and cleared, with items added per code
 * and period.
 */
namespace SeldeVo
{
	public interface IBackgroundReader
	{
		bool IsRunning { get; }

		void BackgroundReaderStart();
		void BackgroundReaderStop();
		void BackgroundReaderAddItem(byte group, byte code, int period, byte[] param = null);
		void BackgroundReaderAddItem(byte code, int period, byte[] param = null);
		void BackgroundReaderClear();
	}
}
