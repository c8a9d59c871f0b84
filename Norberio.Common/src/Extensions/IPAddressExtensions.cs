using System;
using System.Net;
using System.Net.Sockets;

namespace Norberio.Common.Extensions
{
	public static class IPAddressExtensions
	{
		/// <summary>
		/// Orders addresses first by family and then byte by byte. When the common bytes are equal,
		/// addresses of different lengths compare as equal.
		/// </summary>
		public static int Compare(this IPAddress x, IPAddress y)
		{
			int family = x.AddressFamily.CompareTo(y.AddressFamily);
			if (family != 0)
				return family;

			var xBytes = x.GetAddressBytes();
			var yBytes = y.GetAddressBytes();
			int minAddrLen = Math.Min(xBytes.Length, yBytes.Length);
			for (int i = 0; i < minAddrLen; i++)
			{
				int addrDif = xBytes[i].CompareTo(yBytes[i]);
				if (addrDif != 0)
					return addrDif;
			}
			return 0;
		}
		/// <summary>
		/// The ports only break ties between equal addresses.
		/// </summary>
		public static int Compare(this IPAddress x, IPAddress y, int port1, int port2)
		{
			int result = x.Compare(y);
			if (result == 0)
				result = port1.CompareTo(port2);
			return result;
		}

	}

}
