/*
 * Lists the receiver-sync settings by index, with COUNT giving their number, and declares the
 * value choices for several of them.
 */
using System;
using System.Windows.Forms;

namespace SeldeVo.MTK952.RxSync
{
    public enum Index
    {
        OutMode = 0,
        Balance,
        Mix,
        EqLow,
        EqHi,
        Boost,
        PwrLimit,
        Squelch,
        QuickMenu,

        /// <summary>
        /// COUNT is 9, one past QuickMenu at 8.
        /// </summary>
        COUNT,
    }

    public enum Type { Int, Enum }

    public enum OutMode { Mono = 0, Stereo = 1, Mix = 2 };
    public enum Boost { OFF, _5dB, _10dB, _15dB };
    public enum PowerLimit { _50mW, _100mW, OFF };
}
