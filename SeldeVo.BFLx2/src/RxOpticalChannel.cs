/*
 * Models a receive optical channel built on OpticalChannel. It parses link-channel status chunks
 * into RxOpticalChannelStatus, derives a wavelength label from the processor's config options, and
 * exposes the IFB amplifier power held in the user parameter map. SetUserParameters hooks one
 * handler onto three RX parameters. A change to any of them makes the channel ask the device,
 * through _sender, to send fresh power, gain and custom gain values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Brarolio.Core.DataList;
using SeldeVo;
using SeldeVo.Extensions;
using SeldeVo.BFLx2;

namespace SeldeVo.BFLx2
{
    public class RxOpticalChannel : OpticalChannel
	{
        public RxOpticalChannelStatus Status { get; protected set; }

        /// <summary>
        /// Returns the locally held value of parameter 403. The handler below requests a new value
        /// from the device.
        /// </summary>
        public double IfbAmplPower => this.UserParameters[(uint)DataId.UserBasic.UserId.RX_IFB_AMPL_POWER].GetDoubleValue();

        /// <summary>
        /// The same handler serves all three subscriptions, and it ignores sender and event args.
        /// Whichever parameter changed, it requests power, gain and custom gain together.
        /// </summary>
        void RxChannel_IfbAmplSelectionChanged(object sender, 
                                               PropertyChangedEventArgs e)
		{
			// update IfbAmplPower
            _sender.SendCmd_DataListReadData(UserParameters[(uint)DataId.UserBasic.UserId.RX_IFB_AMPL_POWER]);

            _sender.SendCmd_DataListReadData(UserParameters[(uint)DataId.UserBasic.UserId.RX_IFB_AMPL_GAIN]);

            _sender.SendCmd_DataListReadData(UserParameters[(uint)DataId.UserBasic.UserId.RX_IFB_AMPL_CUSTOM_GAIN]);
		}

		public override string WaveLength
		{
			get
			{
				// The label is computed once and cached in _wavelength. The M0 check comes first,
				// so a config that lists both M0 and M2 gives "WIDE".
				if (string.IsNullOrEmpty(_wavelength))
				{
				    if (_proc.Config.Options.Contains("M0"))
				    {
				        _wavelength = "WIDE";
                    }
				    else if (_proc.Config.Options.Contains("M2") || _proc.Config.Options.Contains("M5"))
				    {
				        // Index 0 gets the lower wavelength and every other index the higher one.
				        // For example, index 1 with option M5 gives "1550 nm".
				        _wavelength = (this.Index == 0) ? "1510 nm" : "1550 nm";
				    }
                    else if (_proc.Config.Options.Contains("M4"))
				    {
				        _wavelength = (this.Index == 0) ? "1530 nm" : "1570 nm";
                    }
				    else
				    {
				        // "-" is not empty, so this fallback is also cached and not recomputed.
				        _wavelength = "-";
				    }
                    
				}
				return _wavelength;
            }
		}

		public double IfbLevel
		{
			get
			{
                // When the selection is 0, the power is returned as is. Otherwise it is treated as
                // decibels and converted to a linear value: 20 gives 10^(20/10) = 100, and -3
                // gives about 0.501.
                if (this.UserParameters[(uint)DataId.UserBasic.UserId.RX_IFB_AMPL_SEL].GetInt() == 0)
				{
					return IfbAmplPower;
				}
				else
				{
					return Math.Pow(10, (IfbAmplPower / 10.0));
				}
			}
		}

		internal RxOpticalChannel(Proc proc, int index, byte ad, WDevice.Endianness endianness)
			: base(proc, index, ad, endianness)
		{
			this.Status = new RxOpticalChannelStatus(endianness);
		}

        internal override void SetUserParameters(IEnumerable<KeyValuePair<uint, Brarolio.Core.DataList.Parameter>> parameters)
        {
            // Runs the base handling first. It then subscribes only to parameters present in the
            // map, so a target without them gets no handler.
            base.SetUserParameters(parameters);

            if (UserParameters.ContainsKey((uint)DataId.UserBasic.UserId.RX_IFB_AMPL_SEL))
            {
                UserParameters[(uint)DataId.UserBasic.UserId.RX_IFB_AMPL_SEL].PropertyChanged += RxChannel_IfbAmplSelectionChanged;
            }

            if (UserParameters.ContainsKey((uint)DataId.UserBasic.UserId.RX_IFB_AMPL_CUSTOM_GAIN))
            {
                UserParameters[(uint)DataId.UserBasic.UserId.RX_IFB_AMPL_CUSTOM_GAIN].PropertyChanged += RxChannel_IfbAmplSelectionChanged;
            }

            if (UserParameters.ContainsKey((uint)DataId.UserBasic.UserId.RX_IFB_GAIN))
            {
                UserParameters[(uint)DataId.UserBasic.UserId.RX_IFB_GAIN].PropertyChanged += RxChannel_IfbAmplSelectionChanged;
            }
        }

        /// <summary>
        /// A chunk is laid out as [cmd][payload length][payload]. The method returns the payload
        /// length plus the two header bytes, for example 14 for a length of 12. Chunks with any
        /// other cmd are skipped by the same count without being parsed.
        /// </summary>
        internal override int SetStatus(byte[] data, int index)
        {
            byte cmd = data[index++];
            byte payLoadLen = data[index++];
            if (cmd == Const.CHUNK_DATA_LINK_CH)
            {
                Status.SetFromPayload(data, index);
                // Once the status is parsed, the pending flags trigger follow-up reads of errors
                // and events.
                if(Status.ErrorsPending)
                {
                    SendCmd_ReadErrors();
                }
                if(Status.EventsPending)
                {
                    SendCmd_ReadEvents();
                }
            }
            return payLoadLen + 2;
        }
    }
}
