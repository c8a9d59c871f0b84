/*
 * Every function returns an int status code, and success is that code equal to
 * (int)CP210x_DEVICE_STATUS.CP210x_SUCCESS. SI_GetNumDevices gives the count, a device index below
 * it selects the device for SI_GetProductString and SI_Open, and SI_Open fills in the handle that
 * the later calls take. The ref byte buffer of SI_Read and SI_Write is the first element of the
 * caller's array. The byte count tells the library how far past that element it may read or write.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Norberio.Physical
{
    /// <summary>
    /// Calls into the SiLabs USBXpress driver library (SiUSBXp.dll). Where the library is
    /// missing each call throws DllNotFoundException.
    /// </summary>
    public static class SLUSBXpressDLL
    {
        /// <summary>
        /// Every DllImport names this one constant, so the library name is given once.
        /// </summary>
        private const string DLL = "SiUSBXp.dll";

        /// <summary>
        /// Only the success code has a name; any other returned value means failure.
        /// </summary>
        public enum CP210x_DEVICE_STATUS
        {
            CP210x_SUCCESS = 0x00
        }

        [DllImport(DLL)]
        public static extern int SI_GetNumDevices(ref int numDevices);

        /// <summary>
        /// The StringBuilder is marshalled as an ANSI buffer, so its capacity must hold the whole
        /// string the library writes.
        /// </summary>
        [DllImport(DLL, CharSet = CharSet.Ansi)]
        public static extern int SI_GetProductString(int deviceNum, StringBuilder deviceString, int flags);

        [DllImport(DLL)]
        public static extern int SI_Open(int device, ref uint handle);

        [DllImport(DLL)]
        public static extern int SI_Close(uint handle);

        [DllImport(DLL)]
        public static extern int SI_Read(uint handle, ref byte buffer, int bytesToRead, ref int bytesReturned, int overlapped);

        [DllImport(DLL)]
        public static extern int SI_Write(uint handle, ref byte buffer, int bytesToWrite, ref int bytesWritten, int overlapped);

        [DllImport(DLL)]
        public static extern int SI_FlushBuffers(uint handle, byte flushTransmit, byte flushReceive);

        /// <summary>
        /// This call takes no handle, so it is not tied to one open device.
        /// </summary>
        [DllImport(DLL)]
        public static extern int SI_SetTimeouts(int readTimeout, int writeTimeout);

        [DllImport(DLL)]
        public static extern int SI_CheckRXQueue(uint handle, ref uint numBytesInQueue, ref uint queueStatus);

        [DllImport(DLL)]
        public static extern int SI_GetDLLVersion(ref uint highVersion, ref uint lowVersion);

        [DllImport(DLL)]
        public static extern int SI_GetDriverVersion(ref uint highVersion, ref uint lowVersion);
    }
}
