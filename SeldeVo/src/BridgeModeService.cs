/*
 * Contract for a bridge service exposing a remote device, an enable mode written through
 * SendCmd_WriteBridgeEnable, discovery and connection flags, and firmware-version support
 * properties.
 */
using System;

namespace SeldeVo
{
	public interface IBridgeService
	{
		WDevice RemoteDevice { get; set; }

		BridgeEnableMode BridgeEnableMode { get; }
		bool IsRemoteDiscoveryEnabled { get; set; }

		bool IsBridgeModeSupported { get; }
		Version MinimumFwVersion { get; }
		void SendCmd_WriteBridgeEnable(BridgeEnableMode mode);
		bool RemoteDeviceDisconnectRequired { get; set; }
		bool RemoteDeviceConnected { get; set; }
	}

	public enum BridgeEnableMode
	{
		Disabled = 0,
		EnabledNormal = 1,
		EnabledService = 2,
	}
}
