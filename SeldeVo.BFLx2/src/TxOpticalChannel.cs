/*
 * Models a transmit optical channel that keeps a list of RF filters plus a separate IFB filter,
 * and tracks which filter applies and the RF band it covers. SetUserParameters hooks handlers onto
 * MODE, filter index, tuned frequency and tuned band. Each handler may update SelectedFilter and
 * then calls UpdateRfBand, which sets RfBandMinimum and RfBandMaximum. A tuned frequency change
 * also requests the band value from the device, and a later change of that value reruns the
 * calculation. SetStatus parses link-channel status chunks the same way the receive channel does.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using SeldeVo;
using SeldeVo.Extensions;

namespace SeldeVo.BFLx2
{
	public class TxOpticalChannel : OpticalChannel
	{
        /// <summary>
        /// In Ant mode, Filters is indexed by the TX_FILTER_IDX value. IfbFilter is used instead
        /// whenever Mode is Ifb.
        /// </summary>
        internal List<RfFilter> Filters;
        internal RfFilter       IfbFilter;

        public TxOpticalChannelStatus Status { get; protected set; }

		public override bool IsOn
		{
			get
			{
			    // Any exception from the lookup or the conversion of parameter 302 is swallowed
			    // and reported as off.
			    bool result = false;
			    try
			    {
			        result = this.UserParameters[(uint)DataId.UserBasic.UserId.TX_LINK_ENABLE].GetBoolean();
			    }
			    catch
			    {
			    }
                return result;
			}
		}

		public int SelectFilerIndex
		{
		    get
		    {
		        // Falls back to 0 on any exception, so a failed read selects the first filter.
		        int result = 0;
		        try
		        {//300
		            result = this.UserParameters[(uint)DataId.UserBasic.UserId.TX_FILTER_IDX].GetInt();
		        }
		        catch
		        {
		        }
		        return result;
		    }
		}

        /// <summary>
        /// Set only by the mode and filter-index handlers, so it stays null until one of them runs.
        /// </summary>
        public RfFilter SelectedFilter { get; private set; }

        /// <summary>
        /// Reads parameter 301 directly, without the try/catch used by the properties above.
        /// </summary>
        public int TunedFrequency => this.UserParameters[(uint)DataId.UserBasic.UserId.TX_TUNE_FREQ].GetInt();

        public int TunedFrequencyBand => this.UserParameters[(uint)DataId.UserBasic.UserId.TX_TUNE_BAND].GetInt();

        public bool IsAutomaticGainControlActive
        {
            get { return UserParameters[(uint)DataId.UserBasic.UserId.TX_AGC_ENABLE].GetBoolean(); }
        }

        /// <summary>
        /// Both bounds start at 0 and are written only by UpdateRfBand.
        /// </summary>
        public int RfBandMinimum { get; private set; }

        public int RfBandMaximum { get; private set; }

        void TxChannel_FilterSelectionChanged(object sender, 
                                              PropertyChangedEventArgs e)
        {
            // update selected filter
            if(this.SelectFilerIndex < Filters.Count)
            {
                // When the index is at or past the end of Filters, the previous filter is kept. In
                // Ifb mode this assignment does not affect the band, because UpdateRfBand then
                // reads IfbFilter.
                this.SelectedFilter = Filters[this.SelectFilerIndex];
            }
            UpdateRfBand();
        }

        void TxChannel_ModeChanged(object sender, 
                                   PropertyChangedEventArgs e)
        {
            // update selected filter
            if(Mode == RfMode.Ifb)
            {
                this.SelectedFilter = this.IfbFilter;
            }
            else
            {
                // Switching back to Ant replaces IfbFilter with the list entry at the current
                // filter index.
                this.SelectedFilter = this.Filters[this.SelectFilerIndex];
            }
            UpdateRfBand();
        }

        void TxChannel_TunedFreqChanged(object                       sender,
                                        PropertyChangedEventArgs e)
        {
            // update lower/upper frequency bound
            _sender.SendCmd_DataListReadData(UserParameters[(uint)DataId.UserBasic.UserId.TX_TUNE_BAND]);

            // The bounds are recomputed at once with the band value already held. When the
            // device's answer changes TX_TUNE_BAND, TxChannel_TunedBandChanged recomputes them
            // again.
            UpdateRfBand();
        }

        void TxChannel_TunedBandChanged( object sender, PropertyChangedEventArgs e)
		{
            UpdateRfBand();
		}

		/// <summary>
		/// For a tunable filter, the band is centred on the tuned frequency with integer halving.
		/// Frequency 500000 and band 16000 give 492000 to 508000, and an odd band of 5 around 100
		/// gives 98 to 102. A null filter leaves the previous bounds unchanged.
		/// </summary>
		void UpdateRfBand()
        {
            // update filter band
            if (this.Mode == RfMode.Ifb)
            {
                if(this.IfbFilter != null)
                {
                    this.RfBandMinimum = this.IfbFilter.Range.Min;
                    this.RfBandMaximum = this.IfbFilter.Range.Max;
                }
            }
            else
            {
                if(this.SelectedFilter != null)
                {
                    if(this.SelectedFilter.IsTunable)
                    {
                        this.RfBandMinimum = this.TunedFrequency - (this.TunedFrequencyBand) / 2;
                        this.RfBandMaximum = this.TunedFrequency + (this.TunedFrequencyBand) / 2;
                    }
                    else
                    {
                        this.RfBandMinimum = this.SelectedFilter.Range.Min;
                        this.RfBandMaximum = this.SelectedFilter.Range.Max;
                    }
                }
            }
            
        }

        /// <summary>
        /// Checks that the key is present before indexing. IsAutomaticGainControlActive indexes
        /// without this check.
        /// </summary>
        public bool IsAgcSupported => (UserParameters.ContainsKey((uint)DataId.UserBasic.UserId.TX_AGC_ENABLE) && UserParameters[(uint)DataId.UserBasic.UserId.TX_AGC_ENABLE].IsSupportedByTarget);

        public override string WaveLength
        {
            get
            {
                // Caches the first wavelength listed in this channel's config entry, formatted for
                // example as "1310 nm". If Index is past the end of ChannelsConfig, _wavelength is
                // returned unchanged, which may be null or empty.
                if(string.IsNullOrEmpty(_wavelength) && Index < _proc.Config.ChannelsConfig.Count)
                {
                    _wavelength = string.Format("{0} nm", _proc.Config.ChannelsConfig[Index].Wavelength[0]);
                }
                return _wavelength;
            }
        }

		internal TxOpticalChannel(Proc proc, int index, byte ad, WDevice.Endianness endianness)
			: base(proc, index, ad, endianness)
		{
			this.Status = new TxOpticalChannelStatus(endianness);
		}

        /// <summary>
        /// No handler runs during subscription, so SelectedFilter and the band bounds stay unset
        /// until a subscribed parameter raises PropertyChanged.
        /// </summary>
        internal override void SetUserParameters(IEnumerable<KeyValuePair<uint, Brarolio.Core.DataList.Parameter>> parameters)
        {
            base.SetUserParameters(parameters);

            // listen to changes for rf mode
            if (UserParameters.ContainsKey((uint)DataId.UserBasic.UserId.MODE))
            {
                UserParameters[(uint)DataId.UserBasic.UserId.MODE].PropertyChanged += new PropertyChangedEventHandler(TxChannel_ModeChanged);
            }

            // listen to filter index selection
            if (UserParameters.ContainsKey((uint)DataId.UserBasic.UserId.TX_FILTER_IDX))
            {
                UserParameters[(uint)DataId.UserBasic.UserId.TX_FILTER_IDX].PropertyChanged += new PropertyChangedEventHandler(TxChannel_FilterSelectionChanged);
            }

            // listen to tuned frequency
            if (UserParameters.ContainsKey((uint)DataId.UserBasic.UserId.TX_TUNE_FREQ))
            {
                UserParameters[(uint)DataId.UserBasic.UserId.TX_TUNE_FREQ].PropertyChanged += new PropertyChangedEventHandler(TxChannel_TunedFreqChanged);
            }

            // listen to tuned band
            if (UserParameters.ContainsKey((uint)DataId.UserBasic.UserId.TX_TUNE_BAND))
            {
                UserParameters[(uint)DataId.UserBasic.UserId.TX_TUNE_BAND].PropertyChanged += new PropertyChangedEventHandler(TxChannel_TunedBandChanged);
            }
        }

        /// <summary>
        /// Same chunk handling as the receive channel, but it fills TxOpticalChannelStatus. It
        /// returns payLoadLen plus 2 whatever the cmd.
        /// </summary>
        internal override int SetStatus(byte[] data, int index)
        {
            byte cmd = data[index++];
            byte payLoadLen = data[index++];
            if(cmd == Const.CHUNK_DATA_LINK_CH)
            {
                Status.SetFromPayload(data, index);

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
