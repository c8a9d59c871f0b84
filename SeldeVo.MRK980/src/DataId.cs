/*
 * Holds the numeric identifiers used to address device data: three domain numbers and, per domain,
 * a nested class of parameter ids, with no logic of its own.
 */
namespace SeldeVo.MRK980
{
    /// <summary>
    /// Every member here is a const, so C# copies each value into the code that uses it at compile
    /// time. After a value changes, every assembly that reads it must be rebuilt, or it keeps the
    /// old number.
    /// </summary>
    public class DataId
    {
		/// <summary>
		/// The domain numbers are 0, 2 and 3; 1 is not assigned here.
		/// </summary>
		public const int DOMAIN_USER_ID			                  = 0;
		public const int DOMAIN_EMBER_ID		                  = 2;
		public const int DOMAIN_SERVICE                           = 3;

        /// <summary>
        /// Ids fall into four numeric blocks: 0 to 19, 512 (0x200) to 565, 1024 (0x400) to 1054 and
        /// 1536 (0x600) to 1539. Dividing an id by 512 therefore gives its block number, 0 to 3, so
        /// a new id belongs inside the matching block and must not reuse a taken number.
        /// </summary>
        public class UserBasic
        {
			/// <summary>
			/// The first block holds ids 0 to 12 and then 17 to 19; 13 to 16 are left unassigned.
			/// </summary>
			public const int BOOSTER_MODE							            = 0;
			public const int BOOSTER								            = 1;
			public const int EXT_DC_ALARM_TH						            = 2;
			public const int AMPLI_MODE_VHF							            = 3;
			public const int AMPLI_MODE_UHF							            = 4;
			public const int AMPLI_MODE_DME							            = 5;
			public const int COUNTRY								            = 6;
			public const int DANTE_SRC								            = 7;
			public const int RF_BAR_MODE							            = 8;
			public const int AUDIO_MONITOR							            = 9;
			public const int AUXB_GPIO1								            = 10;
			public const int AUXB_GPIO2								            = 11;
			public const int EXP2_FIBER_OPT_ACT						            = 12;
			public const int ZONE_EN								            = 17;
			public const int ZONE_NAME								            = 18;
			public const int ZONE_RX_EN								            = 19;
			/// <summary>
			/// The 0x200 block runs without gaps from 512 to 565. By their names these ids are
			/// readings such as temperatures, voltages and currents, plus identity values such as
			/// MAC and board ids.
			/// </summary>
			public const int EXPANDER_EN							            = 512;
			public const int TEMP_RF_AMPLI							            = 513;
			public const int TEMP_RF_DEMOD							            = 514;
			public const int TEMP_MAIN								            = 515;
			public const int TEMP_PWR_SUPPLY						            = 516;
			public const int V_RFA									            = 517;
			public const int V_RFB									            = 518;
			public const int V_RF_1V8								            = 519;
			public const int V_RF_3V3								            = 520;
			public const int V_RF_5V								            = 521;
			public const int V_RF_12V								            = 522;
			public const int V_MB_MICRO_DSP_1V1						            = 523;
			public const int V_MB_DANTE_1V2							            = 524;
			public const int V_MB_1V8_D								            = 525;
			public const int V_MB_3V3_D								            = 526;
			public const int V_MB_12V_A								            = 527;
			public const int V_MB_12V_MAIN_RAW						            = 528;
			public const int V_MB_m12V_A							            = 529;
			public const int V_MB_1V8_A								            = 530;
			public const int V_MB_3V3_A								            = 531;
			public const int V_MB_5V_A								            = 532;
			public const int V_MB_5V_HP								            = 533;
			public const int V_MB_VBAT								            = 534;
			public const int V_MB_VREF								            = 535;
			public const int V_MB_m5V_HP							            = 536;
			public const int I_RFA									            = 537;
			public const int I_RFB									            = 538;
			public const int MAC									            = 539;
			public const int BROADWAY_MAC1							            = 540;
			public const int BROADWAY_MAC2							            = 541;
			public const int PWR_SUPPLY_MOD							            = 542;
			public const int DC_CONNECTOR							            = 543;
			public const int RF_BOARD_ID							            = 544;
			public const int AUXB_T1_VOLT_3V3						            = 545;
			public const int AUXB_T1_VOLT_12V						            = 546;
			public const int AUXB_T1_VOLT_m12V						            = 547;
			public const int AUXB_T1_TEMP							            = 548;
			/// <summary>
			/// AUXB_TYPE, AUXB_ID and AUXB_SERIAL take 549 to 551, between the AUXB_T1 readings and
			/// the digital-info ids.
			/// </summary>
			public const int AUXB_TYPE							            = 549;
            public const int AUXB_ID                                          = 550;
            public const int AUXB_SERIAL                                      = 551;
			public const int DIG_INFO_AES3_SR						            = 552;
			public const int DIG_INFO_EXT_WC						            = 553;
			public const int DIG_INFO_DANTE_SR						            = 554;
			/// <summary>
			/// The three band range ids are consecutive, so band n maps to RF_BAND1_RANGE + n - 1
			/// for n from 1 to 3.
			/// </summary>
			public const int RF_BAND1_RANGE							            = 555;
			public const int RF_BAND2_RANGE							            = 556;
			public const int RF_BAND3_RANGE							            = 557;
			/// <summary>
			/// The AUXB_T2 readings take the last eight ids of the block, 558 to 565.
			/// </summary>
			public const int AUXB_T2_VOLT_3V3						            = 558;
			public const int AUXB_T2_VOLT_VAMP						            = 559;
			public const int AUXB_T2_PWR_SUPPLY_TEMP				            = 560;
			public const int AUXB_T2_OPT_AMP_TEMP					            = 561;
			public const int AUXB_T2_OPT_LEV_A						            = 562;
			public const int AUXB_T2_OPT_LEV_B						            = 563;
			public const int AUXB_T2_RF_LEV_A						            = 564;
			public const int AUXB_T2_RF_LEV_B						            = 565;	
			/// <summary>
			/// The 0x400 block runs from 1024 to 1050 without gaps, then skips 1051 and 1052 before
			/// SQ_ON_DELAY and AES3_GAIN.
			/// </summary>
			public const int RX_NAME								            = 1024;
			public const int GROUP									            = 1025;
			public const int CHANNEL								            = 1026;
			public const int SQ_INDEX								            = 1027;
			public const int SQ_UNIT								            = 1028;
			public const int TSQ_SEL								            = 1029;
			public const int TSQ_CONFIG								            = 1030;
			public const int RX_BAND								            = 1031;
			public const int EXPANDER								            = 1032;
			public const int TSQ_ON_DELAY							            = 1033;
			public const int FREQ_DIV								            = 1034;
			public const int OUT_MAIN_IS_LINE						            = 1035;
			public const int OUT_MAIN_GAIN							            = 1036;
			public const int OUT_MAIN_IS_LIFT						            = 1037;
			public const int OUT_AUX_IS_LINE						            = 1038;
			public const int OUT_AUX_GAIN							            = 1039;
			public const int OUT_AUX_IS_LIFT						            = 1040;
			public const int OUT_TRS_IS_LIFT						            = 1041;
			public const int BATTERY_MONITOR						            = 1042;
			public const int DISPLAY_BRIGHTNESS						            = 1043;
			public const int DISPLAY_LOW_TIMEOUT					            = 1044;
			public const int DISPLAY_OFF_TIMEOUT					            = 1045;
			public const int OP_MODE								            = 1046;
			public const int TUNED_FREQ								            = 1047;
			public const int NOISE_SQ								            = 1048;
			public const int PH_INVERTED							            = 1049;
            public const int RSSI_DETECTOR                                    = 1050;
            public const int SQ_ON_DELAY                                      = 1053;
            public const int AES3_GAIN                                        = 1054;
            /// <summary>
            /// The 0x600 block holds four ids, 1536 to 1539.
            /// </summary>
            public const int OUT_MAIN_LEVEL						              = 1536;
            public const int OUT_AUX_LEVEL							          = 1537;
            public const int OUT_TRS_LEVEL						              = 1538;
            public const int CH_TV                                            = 1539;
            
            /// <summary>
            /// This numbering is separate from the parameter ids above: ID_BOOSTER_MODE and
            /// BOOSTER_MODE are both 0, but they are distinct constants of different classes.
            /// </summary>
            public class Enums
            {
                public const int ID_BOOSTER_MODE					            = 0;
                public const int ID_RF_LEV_BAR_MODE				                = 13;
            }
        } 
 
        /// <summary>
        /// Ids 0 to 10 with no gaps. The test parameter ids alternate path and value, with the path
        /// on the odd id and its value on the next even id: 3/4, 5/6 and 7/8.
        /// </summary>
        public class EmberDomain
        {
            public const int PROVIDER_IP			                  = 0;
			public const int PROVIDER_PORT		                      = 1;
			public const int CONNECT				                  = 2;
			public const int TEST_PARAM1_PATH		                  = 3;
			public const int TEST_PARAM1_VALUE		                  = 4;
			public const int TEST_PARAM2_PATH		                  = 5;
			public const int TEST_PARAM2_VALUE		                  = 6;
			public const int TEST_PARAM3_PATH		                  = 7;
			public const int TEST_PARAM3_VALUE		                  = 8;
			public const int CONNECTION_STATE		                  = 9;		
			public const int PROVIDER_PATH_FOUND	                  = 10;
        }

        /// <summary>
        /// Ids 0 to 3 with no gaps. Like the other nested classes, it only supplies numbers and
        /// reads nothing itself.
        /// </summary>
        public class ServiceDomain
        {
            public const int SUB_CARRIER_BW                           = 0;
            public const int SUB_CARRIER_LEVEL                        = 1;
            public const int DC_CUT                                   = 2;
            public const int ALL_MUTE_ON                              = 3;
        }
    }
}
