/*
 * Builds the list of receiver sync parameter definitions in a fixed order inside the constructor.
 * Enum parameters list their choices as strings, and Int parameters carry Min, Max and Step from
 * their initializers. Param.SetFromPayload later overwrites Min, Max and Step with values from the
 * device.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;


namespace SeldeVo.MTK952.RxSync
{
    /// <summary>
    /// Receiver parameters.
    /// </summary>
    public class RxSyncParameters : List<Param> 
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SeldeVo.MTK952.RxSync.RxSyncParameters"/> class.
        /// </summary>
        public RxSyncParameters()
        {
            Add(new Param(Index.OutMode, "Out mode", Type.Enum, "", new StringCollection { "Mono", "Stereo", "Mix" }));

            // Balance and Mix span -18 to +18 in steps of 1, which gives 37 positions.
            Add(new Param(Index.Balance, "Balance", Type.Int, "", null) { Min = -18, Max = +18, Step = 1 });
            Add(new Param(Index.Mix, "Mix", Type.Int, "", null) { Min = -18, Max = +18, Step = 1 });
            // The equalizer bands span -14 to +14 dB in steps of 2, which gives 15 positions.
            Add(new Param(Index.EqLow, "Equalizer Low", Type.Int, "dB", null) { Min = -14, Max = +14, Step = 2 });
            Add(new Param(Index.EqHi, "Equalizer High", Type.Int, "dB", null) { Min = -14, Max = +14, Step = 2 });            

            Add(new Param(Index.Boost, "Volume boost", Type.Enum, "dB", new StringCollection { "OFF", "5", "10", "15" }));
            Add(new Param(Index.PwrLimit, "Power limit", Type.Enum, "mW", new StringCollection { "50", "100", "OFF" }));
            Add(new Param(Index.Squelch, "Squelch", Type.Enum, "dBuV", new StringCollection { "OFF", "0", "3", "6", "9", "12", "15", "18", "21", "24", "28", "32", "36", "40", "46" }));
            Add(new Param(Index.QuickMenu, "Quick menu", Type.Enum, "", new StringCollection { "Bal/Mix", "Clone", "Ch", "Vol view", "OFF" }));            
        }
    }
}
