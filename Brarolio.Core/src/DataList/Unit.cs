/*
 * Lists measurement units, each with a DescriptionAttribute from System.ComponentModel that holds
 * its short symbol text, which can be read back through reflection.
 */
using System.ComponentModel;

namespace Brarolio.Core.DataList
{
	/// <summary>
	/// Measurement unit
	/// </summary>
	public enum Unit
	{
		/// <summary>
		/// Values are implicit and follow declaration order, from None at 0 to Picosecond at 45, so
		/// inserting a member renumbers every one that follows; None carries an empty description.
		/// </summary>
		[Description("")]			None,
		[Description("bool")]		Bool,
		[Description("enum")]		Enum,
		[Description("%")]			Percent,
		[Description("°")]			Degrees,
		[Description("rad")]		Radians,
		[Description("°C")]			Celsius,
		[Description("°F")]			Fahrenheit,
		[Description("pV")]			pV,
		[Description("nV")]			nV,
		[Description("uV")]			uV,
		[Description("mV")]			mV,
		[Description("V")]			V,
		[Description("KV")]			KV,
		[Description("pA")]			pA,
		[Description("nA")]			nA,
		[Description("uA")]			uA,
		[Description("mA")]			mA,
		[Description("A")]			A,
		[Description("KA")]			KA,
		[Description("pW")]			pW,
		[Description("nW")]			nW,
		[Description("uW")]			uW,
		[Description("mW")]			mW,
		[Description("W")]			W,
		[Description("KW")]			KW,
		[Description("MW")]			MW,
		[Description("Hz")]			Hz,
		[Description("KHz")]		KHz,
		[Description("MHz")]		MHz,
		[Description("GHz")]		GHz,
		[Description("dB")]			dB,
		[Description("dBu")]		dBu,
		[Description("dBm")]		dBm,
		[Description("dBuV")]		dBuV,
		[Description("dBFS")]		dBFS,
		[Description("YY")]			Year,
		/// <summary>
		/// The "MM" of Month and the "mm" of Minute differ only in letter case, so any lookup by
		/// description must compare case-sensitively to keep them apart.
		/// </summary>
		[Description("MM")]			Month,
		[Description("DD")]			Day,
		[Description("HH")]			Hour,
		[Description("mm")]			Minute,
		[Description("s")]			Second,
		[Description("ms")]			Millisecond,
		[Description("us")]			Microsecond,
		[Description("ns")]			Nanosecond,
		[Description("ps")]			Picosecond,
	}
}
