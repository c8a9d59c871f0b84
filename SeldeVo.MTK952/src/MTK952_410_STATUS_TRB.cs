namespace SeldeVo.MTK952
{
    public enum MenuType { Basic, Advance };

    /// <summary>
    /// Each code fits in one byte. Both 0x00 and 0xFF mean no valid receiver, so a check must
    /// reject both.
    /// </summary>
    public enum ReceiverCode
    {
        // Receiver indentifier
        INVALID1 = 0x00,
        INVALID2 = 0xFF,
        MPR50_IEM_ST = 0x10,     /* MPR50 APP "IEM ST" */
        MPR50_IEM_IFB = 0x11,     /* MPR50 APP "IEM IFB" */
        MPR50_IFB_ENS_NB = 0x12,     /* MPR50 APP "IFB ENSEMBLE NB" */
        MPR50_IFB_ENS_WB = 0x13,     /* MPR50 APP "IFB ENSEMBLE WB" */
        /// <summary>
        /// One code covers the plain and the LL app mode, whereas MPR50 has separate codes 0x10 and
        /// 0x16.
        /// </summary>
        MPR30_IEM_ST = 0x14,     /* MPR30 APP "IEM ST" or "IEM ST LL" */
        MPR30_IFB_ENR_WB = 0x15,     /* MPR30 APP "IFB ENSEMBLE WB" */
        MPR50_IEM_ST_LL = 0x16,     /* MPR50 APP "IEM ST LL" */
        MPR60_AFDMA = 0x1B,     /* MPR60 APP "AFDMA" */
        RPU500_NB = 0x60,     /* RPU500 NB */
        RPU500_50K = 0x61,     /* RPU500 50k */
        RPU500_25K = 0x62,     /* RPU500 25k */
        RPU500_12K5 = 0x63,     /* RPU500 12.5k */
        MCR54_ENS_WB = 0x70,     /* MCR54 APP "ENSEMBLE WB" */
        MRK980_ENS_WB = 0x80,     /* MRK980 "ENSEMBLE WB" */
        MRK980_ENS_NB = 0x81,     /* MRK980 "ENSEMBLE NB" */
        MRK920 = 0x82,     /* MRK920; layout not in the code: next free code of the MRK9x0 block */
        COM_WISY_50K = 0x90,     /* COM-WISY */
        COM_WISY_25K = 0x91,     /* COM-WISY */
        COM_WISY_20K = 0x92,     /* COM-WISY */
        COM_WISY_12K5 = 0x93,     /* COM-WISY */
        COM_12K5 = 0x94,     /* COM 12.5k */

        // Legacy emulation modes
        NONE_d50 = 0xC0,     /* NONE 50us */
        /// <summary>
        /// Emulation modes take 0xC0 to 0xC7, above every receiver code. The us figure in each
        /// comment is the de-emphasis time.
        /// </summary>
        NONE_d75 = 0xC1,     /* NONE 75us */
        SR_ST = 0xC2,     /* ShureEmu 50us */
        EVO_ST = 0xC3,     /* SennEVO 50us */
        MOTO_ZDF = 0xC4,     /* MotoEmu 75us */
        OVL = 0xC5,     /* ShureEmu OVL */
        EVO_MONO = 0xC6,     /* SennEVO MONO */
        SEN_MONO = 0xC7,     /* SenChip MONO 50us */
    };
}
