/*
 * Builds an XML snapshot of the device's default transmitter presets, as part of the partial
 * ConfigFileCtrl class. The single static method walks the preset manager's default list and emits
 * one PRESET element for each valid entry. Each setting becomes a child element carrying its value
 * plus "1"/"0" Load and Lock attributes taken from the preset header's load/lock flags. Mode
 * settings also carry a Wr attribute. A failure in one preset is logged and collected while the
 * loop goes on, so the caller still receives the other presets. A failure outside the loop yields
 * null instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Linq;
using SeldeVo.MTK952;
using Mode = SeldeVo.MTK952.Mode;
using Preset = SeldeVo.MTK952.Preset;

namespace Wpf_SelvaVio.MTK.ConfigFiles
{
	/// <summary>
	/// Interaction logic for ConfigFileCtrl.xaml
	/// </summary>
	public partial class ConfigFileCtrl : UserControl
	{
		/// <summary>
		/// Returns a PRESETS element whose children are the serialized valid presets, in list
		/// order. If a preset throws part way, its half-built element is dropped and its error text
		/// is shown after the loop. Returns null only when the setup or the error reporting itself
		/// throws. Clone does not affect the output shown here.
		/// </summary>
		public static XElement CreatePresetList(MTK952 Device, bool Clone)
		{
			try
			{
				// The main processor must be an FSProc. Any other type throws InvalidCastException
				// here, which reaches the outer catch, so the method shows a message box and
				// returns null.
				FSProc DevProc = (FSProc)Device.MainProcessor;
				// Root element; it stays empty (but non-null) when the list has no entries or none
				// are valid.
				XElement MainElement = new XElement("PRESETS");

				// Collects one "PresetN: message" line per failing preset, so the user sees a
				// single combined dialog instead of one dialog per failure.
				List<string> ErrList = new List<string>();

				// PrCounter is the list position, not the preset's own Index. Error lines use the
				// position, while the PRESET Value attribute uses Index.
				for (int PrCounter = 0; PrCounter < DevProc.PresetMgr.DefaultPrs.Count; PrCounter++)
				{
					// The per-preset try keeps one broken preset from aborting the export of the
					// rest.
					try
					{
						// Invalid entries are skipped without any element or error entry, so the
						// output can have fewer PRESET elements than the list has slots.
						if (DevProc.PresetMgr.DefaultPrs[PrCounter].IsValid)
						{
							//General View------------------------
							Preset.TxPreset Pr = DevProc.PresetMgr.DefaultPrs[PrCounter];
							XElement PresetElement = new XElement("PRESET");
							// Type is written as the enum's numeric value, not its name, so a
							// reader must cast the integer back to the same enum.
							PresetElement.Add(new XAttribute("Type", ((int)Pr.Type).ToString()));
							PresetElement.Add(new XAttribute("Value", Pr.Index.ToString()));
							// The PRESET Name attribute comes from the header, while the NAME
							// child below takes its value from the preset data; the two are read
							// separately and may differ.
							PresetElement.Add(new XAttribute("Name", Pr.Header.Name.Value));
							PresetElement.Add(new XAttribute("Show", Pr.Header.Flags.IsVisible ? "1" : "0"));

							// Every setting repeats this pair: IsParamLodable feeds the Load
							// attribute and IsParamLocked feeds the Lock attribute, each written
							// as "1" or "0".
							bool IsAllow = Pr.Header.LoadLockFlags.IsParamLodable(Preset.LoadLockParam.Name);
							bool IsLock = Pr.Header.LoadLockFlags.IsParamLocked(Preset.LoadLockParam.Name);
							XElement BuffElement = new XElement("NAME");
							BuffElement.Add(new XAttribute("Value", Pr.Data.Name.Value));
							BuffElement.Add(new XAttribute("Load", IsAllow ? "1" : "0"));
							BuffElement.Add(new XAttribute("Lock", IsLock ? "1" : "0"));
							PresetElement.Add(BuffElement);


							IsAllow = Pr.Header.LoadLockFlags.IsParamLodable(Preset.LoadLockParam.Gr);
							IsLock = Pr.Header.LoadLockFlags.IsParamLocked(Preset.LoadLockParam.Gr);
							BuffElement = new XElement("GROUP");
							BuffElement.Add(new XAttribute("Value", Pr.Data.GrIndex.ToString()));
							BuffElement.Add(new XAttribute("Load", IsAllow ? "1" : "0"));
							BuffElement.Add(new XAttribute("Lock", IsLock ? "1" : "0"));
							PresetElement.Add(BuffElement);


							IsAllow = Pr.Header.LoadLockFlags.IsParamLodable(Preset.LoadLockParam.Ch);
							IsLock = Pr.Header.LoadLockFlags.IsParamLocked(Preset.LoadLockParam.Ch);
							BuffElement = new XElement("CHANNEL");
							BuffElement.Add(new XAttribute("Value", Pr.Data.ChIndex.ToString()));
							BuffElement.Add(new XAttribute("Load", IsAllow ? "1" : "0"));
							BuffElement.Add(new XAttribute("Lock", IsLock ? "1" : "0"));
							PresetElement.Add(BuffElement);


							IsAllow = Pr.Header.LoadLockFlags.IsParamLodable(Preset.LoadLockParam.Pwr);
							IsLock = Pr.Header.LoadLockFlags.IsParamLocked(Preset.LoadLockParam.Pwr);
							BuffElement = new XElement("PWR");
							// The raw value is handed to XAttribute, which does its own string
							// conversion instead of calling ToString here.
							BuffElement.Add(new XAttribute("Value", Pr.Data.RfPower.Value));
							BuffElement.Add(new XAttribute("Load", IsAllow ? "1" : "0"));
							BuffElement.Add(new XAttribute("Lock", IsLock ? "1" : "0"));
							PresetElement.Add(BuffElement);

							IsAllow = Pr.Header.LoadLockFlags.IsParamLodable(Preset.LoadLockParam.PwrOnStartup);
							IsLock = Pr.Header.LoadLockFlags.IsParamLocked(Preset.LoadLockParam.PwrOnStartup);
							BuffElement = new XElement("PWRONSTART");
							// The power-on-startup setting is stored as its integer code.
							BuffElement.Add(new XAttribute("Value", ((int)Pr.Data.PwrOnStartup.Value).ToString()));
							BuffElement.Add(new XAttribute("Load", IsAllow ? "1" : "0"));
							BuffElement.Add(new XAttribute("Lock", IsLock ? "1" : "0"));
							PresetElement.Add(BuffElement);


							IsAllow = Pr.Header.LoadLockFlags.IsParamLodable(Preset.LoadLockParam.TxMode);
							IsLock = Pr.Header.LoadLockFlags.IsParamLocked(Preset.LoadLockParam.TxMode);
							BuffElement = new XElement("MASTERMODE");
							// The boolean flag becomes "1" for master mode and "0" otherwise,
							// using the TxMode load/lock flags.
							BuffElement.Add(new XAttribute("Value", Pr.Data.MasterMode ? "1" : "0"));
							BuffElement.Add(new XAttribute("Load", IsAllow ? "1" : "0"));
							BuffElement.Add(new XAttribute("Lock", IsLock ? "1" : "0"));
							PresetElement.Add(BuffElement);

							// MODE groups the mode code and the optional mode parameters. Each
							// parameter is added only when its value is non-null, so a mode
							// without, say, a compander simply lacks that child.
							XElement ChildElement = new XElement("MODE");

							XElement CodeElement = new XElement("CODE");
							// The selected mode code is saved as its numeric enum value.
							int CodeValue = (int)Pr.ModeData.ModeCode;

							CodeElement.Add(new XAttribute("SelectedCode", CodeValue.ToString()));

							// The CODE element is always marked writable ("1"), unlike the
							// parameters below, which copy IsEditable from each field.
							bool IsWrable = true;
							IsAllow = Pr.Header.LoadLockFlags.IsParamLodable(Preset.LoadLockParam.Mode);
							IsLock = Pr.Header.LoadLockFlags.IsParamLocked(Preset.LoadLockParam.Mode);

							CodeElement.Add(new XAttribute("Wr", IsWrable ? "1" : "0"));
							CodeElement.Add(new XAttribute("Load", IsAllow ? "1" : "0"));
							CodeElement.Add(new XAttribute("Lock", IsLock ? "1" : "0"));
							ChildElement.Add(CodeElement);

							// The invariant culture keeps numeric text independent of the user's
							// locale. For example, 0.5 is written as "0.5" even where the decimal
							// separator is a comma.
							IFormatProvider Provider = CultureInfo.InvariantCulture;



							// The value is boxed into object so that the shared Data variable can
							// be null-checked and formatted the same way for each mode parameter.
							object Data = Pr.ModeData.Compander.Value;
							System.Type DataType = Pr.ModeData.Compander.DataType;
							IsWrable = Pr.ModeData.Compander.IsEditable;
							IsAllow = Pr.Header.LoadLockFlags.IsParamLodable(Preset.LoadLockParam.ModeCompander);
							IsLock = Pr.Header.LoadLockFlags.IsParamLocked(Preset.LoadLockParam.ModeCompander);

							if (Data != null)
							{
								XElement ParamElement = new XElement("COMPANDER");
								// The unboxing cast needs the boxed value to be an int. If it is
								// any other type, the cast throws, and the exception lands in the
								// per-preset catch, dropping this whole preset.
								ParamElement.Add(new XAttribute("Value", Convert.ToString((int)Data, Provider)));
								ParamElement.Add(new XAttribute("Wr", IsWrable ? "1" : "0"));
								ParamElement.Add(new XAttribute("Load", IsAllow ? "1" : "0"));
								ParamElement.Add(new XAttribute("Lock", IsLock ? "1" : "0"));
								ChildElement.Add(ParamElement);
							}


							Data = Pr.ModeData.HPF.Value;
							DataType = Pr.ModeData.HPF.DataType;
							IsWrable = Pr.ModeData.HPF.IsEditable;
							IsAllow = Pr.Header.LoadLockFlags.IsParamLodable(Preset.LoadLockParam.ModeHPF);
							IsLock = Pr.Header.LoadLockFlags.IsParamLocked(Preset.LoadLockParam.ModeHPF);

							if (Data != null)
							{
								XElement ParamElement = new XElement("HP_FILTER");
								// Convert.ToString with the invariant provider formats whatever
								// numeric type the field holds, without a cast.
								ParamElement.Add(new XAttribute("Value", Convert.ToString(Data, Provider)));
								ParamElement.Add(new XAttribute("Wr", IsWrable ? "1" : "0"));
								ParamElement.Add(new XAttribute("Load", IsAllow ? "1" : "0"));
								ParamElement.Add(new XAttribute("Lock", IsLock ? "1" : "0"));
								ChildElement.Add(ParamElement);
							}


							Data = Pr.ModeData.LPF.Value;
							DataType = Pr.ModeData.LPF.DataType;
							IsWrable = Pr.ModeData.LPF.IsEditable;
							IsAllow = Pr.Header.LoadLockFlags.IsParamLodable(Preset.LoadLockParam.ModeLPF);
							IsLock = Pr.Header.LoadLockFlags.IsParamLocked(Preset.LoadLockParam.ModeLPF);

							if (Data != null)
							{
								XElement ParamElement = new XElement("LP_FILTER");
								ParamElement.Add(new XAttribute("Value", Convert.ToString(Data, Provider)));
								ParamElement.Add(new XAttribute("Wr", IsWrable ? "1" : "0"));
								ParamElement.Add(new XAttribute("Load", IsAllow ? "1" : "0"));
								ParamElement.Add(new XAttribute("Lock", IsLock ? "1" : "0"));
								ChildElement.Add(ParamElement);
							}

							Data = Pr.ModeData.Preemphasis.Value;
							DataType = Pr.ModeData.Preemphasis.DataType;
							IsWrable = Pr.ModeData.Preemphasis.IsEditable;
							IsAllow = Pr.Header.LoadLockFlags.IsParamLodable(Preset.LoadLockParam.ModePre);
							IsLock = Pr.Header.LoadLockFlags.IsParamLocked(Preset.LoadLockParam.ModePre);

							if (Data != null)
							{
								XElement ParamElement = new XElement("PRE_EMPHASIS");
								ParamElement.Add(new XAttribute("Value", Convert.ToString(Data, Provider)));
								ParamElement.Add(new XAttribute("Wr", IsWrable ? "1" : "0"));
								ParamElement.Add(new XAttribute("Load", IsAllow ? "1" : "0"));
								ParamElement.Add(new XAttribute("Lock", IsLock ? "1" : "0"));
								ChildElement.Add(ParamElement);
							}


							Data = Pr.ModeData.ParamPeakDev.Value;
							DataType = Pr.ModeData.ParamPeakDev.DataType;
							IsWrable = Pr.ModeData.ParamPeakDev.IsEditable;
							IsAllow = Pr.Header.LoadLockFlags.IsParamLodable(Preset.LoadLockParam.ModeFmPeakDev);
							IsLock = Pr.Header.LoadLockFlags.IsParamLocked(Preset.LoadLockParam.ModeFmPeakDev);

							if (Data != null)
							{
								XElement ParamElement = new XElement("PEAK_DEV");
								ParamElement.Add(new XAttribute("Value", Convert.ToString(Data, Provider)));
								ParamElement.Add(new XAttribute("Wr", IsWrable ? "1" : "0"));
								ParamElement.Add(new XAttribute("Load", IsAllow ? "1" : "0"));
								ParamElement.Add(new XAttribute("Lock", IsLock ? "1" : "0"));
								ChildElement.Add(ParamElement);
							}


							Data = Pr.ModeData.Tsq.Value;
							DataType = Pr.ModeData.Tsq.DataType;
							IsWrable = Pr.ModeData.Tsq.IsEditable;
							IsAllow = Pr.Header.LoadLockFlags.IsParamLodable(Preset.LoadLockParam.ModeTsq);
							IsLock = Pr.Header.LoadLockFlags.IsParamLocked(Preset.LoadLockParam.ModeTsq);

							if (Data != null)
							{
								XElement ParamElement = new XElement("TSQ");
								ParamElement.Add(new XAttribute("Value", Convert.ToString(Data, Provider)));
								ParamElement.Add(new XAttribute("Wr", IsWrable ? "1" : "0"));
								ParamElement.Add(new XAttribute("Load", IsAllow ? "1" : "0"));
								ParamElement.Add(new XAttribute("Lock", IsLock ? "1" : "0"));
								ChildElement.Add(ParamElement);
							}


							Data = Pr.ModeData.TsqDev.Value;
							DataType = Pr.ModeData.TsqDev.DataType;
							IsWrable = Pr.ModeData.TsqDev.IsEditable;
							IsAllow = Pr.Header.LoadLockFlags.IsParamLodable(Preset.LoadLockParam.ModeTsqDev);
							IsLock = Pr.Header.LoadLockFlags.IsParamLocked(Preset.LoadLockParam.ModeTsqDev);

							if (Data != null)
							{
								XElement ParamElement = new XElement("TSQ_DEV");
								ParamElement.Add(new XAttribute("Value", Convert.ToString(Data, Provider)));
								ParamElement.Add(new XAttribute("Wr", IsWrable ? "1" : "0"));
								ParamElement.Add(new XAttribute("Load", IsAllow ? "1" : "0"));
								ParamElement.Add(new XAttribute("Lock", IsLock ? "1" : "0"));
								ChildElement.Add(ParamElement);
							}

							// The MODE element is attached only after all its optional parameters
							// have been added.
							PresetElement.Add(ChildElement);

							//Audio-------------------------
							ChildElement = new XElement("AUDIO");
							// The AUDIO group collects modulation gain, the four channel gains,
							// the link flag and the two source selectors.
							Data = Pr.Data.Audio.ModulationGain.Value;
							Type t = Pr.Data.Audio.ModulationGain.Value.GetType();

							IsAllow = Pr.Header.LoadLockFlags.IsParamLodable(Preset.LoadLockParam.ModGain);
							IsLock = Pr.Header.LoadLockFlags.IsParamLocked(Preset.LoadLockParam.ModGain);

							if (Data != null)
							{
								XElement ParamElement = new XElement("MODGAIN");
								ParamElement.Add(new XAttribute("Value", Convert.ToString(Data, Provider)));
								ParamElement.Add(new XAttribute("Load", IsAllow ? "1" : "0"));
								ParamElement.Add(new XAttribute("Lock", IsLock ? "1" : "0"));
								ChildElement.Add(ParamElement);
							}


							// The analog and digital left and right gains all share the single
							// AfGain load/lock flag. Loading or locking one therefore applies the
							// same flags to all four elements.
							Data = Pr.Data.Audio.Analog[0].Value;
							t = Pr.Data.Audio.Analog[0].Value.GetType();

							IsAllow = Pr.Header.LoadLockFlags.IsParamLodable(Preset.LoadLockParam.AfGain);
							IsLock = Pr.Header.LoadLockFlags.IsParamLocked(Preset.LoadLockParam.AfGain);

							if (Data != null)
							{
								XElement ParamElement = new XElement("ANLEFT");
								// The channel gain elements store their number in a Gain attribute
								// rather than Value.
								ParamElement.Add(new XAttribute("Gain", Convert.ToString(Data, Provider)));
								ParamElement.Add(new XAttribute("Load", IsAllow ? "1" : "0"));
								ParamElement.Add(new XAttribute("Lock", IsLock ? "1" : "0"));
								ChildElement.Add(ParamElement);
							}


							Data = Pr.Data.Audio.Analog[1].Value;
							t = Pr.Data.Audio.Analog[1].Value.GetType();

							IsAllow = Pr.Header.LoadLockFlags.IsParamLodable(Preset.LoadLockParam.AfGain);
							IsLock = Pr.Header.LoadLockFlags.IsParamLocked(Preset.LoadLockParam.AfGain);

							if (Data != null)
							{
								XElement ParamElement = new XElement("ANRIGHT");
								ParamElement.Add(new XAttribute("Gain", Convert.ToString(Data, Provider)));
								ParamElement.Add(new XAttribute("Load", IsAllow ? "1" : "0"));
								ParamElement.Add(new XAttribute("Lock", IsLock ? "1" : "0"));
								ChildElement.Add(ParamElement);
							}


							Data = Pr.Data.Audio.Digital[0].Value;
							t = Pr.Data.Audio.Digital[0].Value.GetType();

							IsAllow = Pr.Header.LoadLockFlags.IsParamLodable(Preset.LoadLockParam.AfGain);
							IsLock = Pr.Header.LoadLockFlags.IsParamLocked(Preset.LoadLockParam.AfGain);

							if (Data != null)
							{
								XElement ParamElement = new XElement("DIGLEFT");
								ParamElement.Add(new XAttribute("Gain", Convert.ToString(Data, Provider)));
								ParamElement.Add(new XAttribute("Load", IsAllow ? "1" : "0"));
								ParamElement.Add(new XAttribute("Lock", IsLock ? "1" : "0"));
								ChildElement.Add(ParamElement);
							}


							Data = Pr.Data.Audio.Digital[1].Value;
							t = Pr.Data.Audio.Digital[1].Value.GetType();

							IsAllow = Pr.Header.LoadLockFlags.IsParamLodable(Preset.LoadLockParam.AfGain);
							IsLock = Pr.Header.LoadLockFlags.IsParamLocked(Preset.LoadLockParam.AfGain);

							if (Data != null)
							{
								XElement ParamElement = new XElement("DIGRIGHT");
								ParamElement.Add(new XAttribute("Gain", Convert.ToString(Data, Provider)));
								ParamElement.Add(new XAttribute("Load", IsAllow ? "1" : "0"));
								ParamElement.Add(new XAttribute("Lock", IsLock ? "1" : "0"));
								ChildElement.Add(ParamElement);
							}


							// Assigning the bool to Data boxes it, so this null check always
							// passes and LINKED is always written.
							Data = Pr.Data.Audio.Linked;
							t = Pr.Data.Audio.Linked.GetType();

							IsAllow = Pr.Header.LoadLockFlags.IsParamLodable(Preset.LoadLockParam.LRGainLinked);
							IsLock = Pr.Header.LoadLockFlags.IsParamLocked(Preset.LoadLockParam.LRGainLinked);

							if (Data != null)
							{
								XElement ParamElement = new XElement("LINKED");
								// Written as "1" when the left and right gains are linked,
								// otherwise "0".
								ParamElement.Add(new XAttribute("Value", Pr.Data.Audio.Linked ? "1" : "0"));
								ParamElement.Add(new XAttribute("Load", IsAllow ? "1" : "0"));
								ParamElement.Add(new XAttribute("Lock", IsLock ? "1" : "0"));
								ChildElement.Add(ParamElement);
							}


							// The mono source is written as its integer code under the ModSource
							// flags.
							Data = Pr.Data.Mono.Value;

							IsAllow = Pr.Header.LoadLockFlags.IsParamLodable(Preset.LoadLockParam.ModSource);
							IsLock = Pr.Header.LoadLockFlags.IsParamLocked(Preset.LoadLockParam.ModSource);

							if (Data != null)
							{
								XElement ParamElement = new XElement("MONOSRC");
								ParamElement.Add(new XAttribute("Value", ((int)Data).ToString()));
								ParamElement.Add(new XAttribute("Load", IsAllow ? "1" : "0"));
								ParamElement.Add(new XAttribute("Lock", IsLock ? "1" : "0"));
								ChildElement.Add(ParamElement);
							}


							// The audio input selection uses the InSel load/lock flags and is
							// written as an integer code.
							Data = Pr.Data.AudioSrc.Value;

							IsAllow = Pr.Header.LoadLockFlags.IsParamLodable(Preset.LoadLockParam.InSel);
							IsLock = Pr.Header.LoadLockFlags.IsParamLocked(Preset.LoadLockParam.InSel);

							if (Data != null)
							{
								XElement ParamElement = new XElement("AUDIOSRC");
								ParamElement.Add(new XAttribute("Value", ((int)Data).ToString()));
								ParamElement.Add(new XAttribute("Load", IsAllow ? "1" : "0"));
								ParamElement.Add(new XAttribute("Lock", IsLock ? "1" : "0"));
								ChildElement.Add(ParamElement);
							}

							PresetElement.Add(ChildElement);

							//Equalizer-----------------------
							ChildElement = new XElement("EQUALIZER");

							// The three equalizer cells share the EqCurve load/lock flags, so
							// their Load and Lock attributes always match.
							Data = Pr.Data.Equalizer.LowPass;

							IsAllow = Pr.Header.LoadLockFlags.IsParamLodable(Preset.LoadLockParam.EqCurve);
							IsLock = Pr.Header.LoadLockFlags.IsParamLocked(Preset.LoadLockParam.EqCurve);

							if (Data != null)
							{
								XElement ParamElement = new XElement("LOWPASS");
								// Gain and Freq here use plain ToString, which formats with the
								// current culture. Q below goes through the invariant provider.
								ParamElement.Add(new XAttribute("Gain", Pr.Data.Equalizer.LowPass.Gain.ToString()));
								ParamElement.Add(new XAttribute("Freq", Pr.Data.Equalizer.LowPass.Freq.ToString()));
								ParamElement.Add(new XAttribute("Load", IsAllow ? "1" : "0"));
								ParamElement.Add(new XAttribute("Lock", IsLock ? "1" : "0"));
								ChildElement.Add(ParamElement);
							}


							Data = Pr.Data.Equalizer.BandPass;

							IsAllow = Pr.Header.LoadLockFlags.IsParamLodable(Preset.LoadLockParam.EqCurve);
							IsLock = Pr.Header.LoadLockFlags.IsParamLocked(Preset.LoadLockParam.EqCurve);

							if (Data != null)
							{
								XElement ParamElement = new XElement("BANDPASS");
								// The band-pass cell is cast to EqShelvingCell to read Gain and
								// Freq. If the object is not of that type, the cast throws and
								// this preset is dropped through the per-preset catch.
								ParamElement.Add(new XAttribute("Gain", ((RfTx.Equalizer.EqShelvingCell)Pr.Data.Equalizer.BandPass).Gain.ToString()));
								ParamElement.Add(new XAttribute("Freq", ((RfTx.Equalizer.EqShelvingCell)Pr.Data.Equalizer.BandPass).Freq.ToString()));
								// Only the band-pass cell carries a Q attribute.
								ParamElement.Add(new XAttribute("Q", Convert.ToString(Pr.Data.Equalizer.BandPass.Q, Provider)));
								ParamElement.Add(new XAttribute("Load", IsAllow ? "1" : "0"));
								ParamElement.Add(new XAttribute("Lock", IsLock ? "1" : "0"));
								ChildElement.Add(ParamElement);
							}


							Data = Pr.Data.Equalizer.HighPass;

							IsAllow = Pr.Header.LoadLockFlags.IsParamLodable(Preset.LoadLockParam.EqCurve);
							IsLock = Pr.Header.LoadLockFlags.IsParamLocked(Preset.LoadLockParam.EqCurve);

							if (Data != null)
							{
								XElement ParamElement = new XElement("HIGHPASS");
								ParamElement.Add(new XAttribute("Gain", Pr.Data.Equalizer.HighPass.Gain.ToString()));
								ParamElement.Add(new XAttribute("Freq", Pr.Data.Equalizer.HighPass.Freq.ToString()));
								ParamElement.Add(new XAttribute("Load", IsAllow ? "1" : "0"));
								ParamElement.Add(new XAttribute("Lock", IsLock ? "1" : "0"));
								ChildElement.Add(ParamElement);
							}


							// The equalizer's ON element receives the IsBypass flag as "1" or "0",
							// under the EqBypass load/lock flags.
							Data = Pr.Data.Equalizer.IsBypass;

							IsAllow = Pr.Header.LoadLockFlags.IsParamLodable(Preset.LoadLockParam.EqBypass);
							IsLock = Pr.Header.LoadLockFlags.IsParamLocked(Preset.LoadLockParam.EqBypass);

							if (Data != null)
							{
								XElement ParamElement = new XElement("ON");
								ParamElement.Add(new XAttribute("Value", Pr.Data.Equalizer.IsBypass ? "1" : "0"));
								ParamElement.Add(new XAttribute("Load", IsAllow ? "1" : "0"));
								ParamElement.Add(new XAttribute("Lock", IsLock ? "1" : "0"));
								ChildElement.Add(ParamElement);
							}

							// The EQUALIZER group is attached after its three cells and the bypass
							// element.
							PresetElement.Add(ChildElement);


							//Ext----------------------------
							Data = Pr.Data.ExtAntMeasEnabled;

							// The external setting has no group element of its own.
							IsAllow = Pr.Header.LoadLockFlags.IsParamLodable(Preset.LoadLockParam.ExtAttEn);
							IsLock = Pr.Header.LoadLockFlags.IsParamLocked(Preset.LoadLockParam.ExtAttEn);

							if (Data != null)
							{
								XElement ParamElement = new XElement("EXTATT");
								ParamElement.Add(new XAttribute("Value", Pr.Data.ExtAntMeasEnabled ? "1" : "0"));
								ParamElement.Add(new XAttribute("Load", IsAllow ? "1" : "0"));
								ParamElement.Add(new XAttribute("Lock", IsLock ? "1" : "0"));
								// EXTATT is added straight to PRESET, between EQUALIZER and
								// DISPLAY, rather than to a child group.
								PresetElement.Add(ParamElement);
							}


							//Display-----------------------------
							ChildElement = new XElement("DISPLAY");
							// Contrast and timeout both use the Dpy load/lock flags and are
							// written as integers.
							Data = Pr.Data.Display.Contrast;

							IsAllow = Pr.Header.LoadLockFlags.IsParamLodable(Preset.LoadLockParam.Dpy);
							IsLock = Pr.Header.LoadLockFlags.IsParamLocked(Preset.LoadLockParam.Dpy);

							if (Data != null)
							{
								XElement ParamElement = new XElement("CONTRAST");
								ParamElement.Add(new XAttribute("Value", ((int)Data).ToString()));
								ParamElement.Add(new XAttribute("Load", IsAllow ? "1" : "0"));
								ParamElement.Add(new XAttribute("Lock", IsLock ? "1" : "0"));
								ChildElement.Add(ParamElement);
							}


							Data = Pr.Data.Display.Timeout;

							IsAllow = Pr.Header.LoadLockFlags.IsParamLodable(Preset.LoadLockParam.Dpy);
							IsLock = Pr.Header.LoadLockFlags.IsParamLocked(Preset.LoadLockParam.Dpy);

							if (Data != null)
							{
								XElement ParamElement = new XElement("TIMEOUT");
								ParamElement.Add(new XAttribute("Value", ((int)Data).ToString()));
								ParamElement.Add(new XAttribute("Load", IsAllow ? "1" : "0"));
								ParamElement.Add(new XAttribute("Lock", IsLock ? "1" : "0"));
								ChildElement.Add(ParamElement);
							}

							// DISPLAY is always the last child of PRESET.
							PresetElement.Add(ChildElement);

							// The preset is added to the root only after every step above
							// succeeded, so a preset that threw leaves no trace in the XML.
							MainElement.Add(PresetElement);
						}
					}
					catch (Exception ex)
					{
						// The exception is logged first, before its message is added to the
						// combined error text.
						Log.WriteStringToLog(ex, "CreatePresetList");
						// For example, an exception at list position 3 with message "x" gives the
						// line "Preset3: x".
						ErrList.Add("Preset" + PrCounter + ": " + ex.Message);
					}
				}

				// The dialog appears only after the whole list has been walked.
				if (ErrList.Count > 0)
				{
					string wholeErr = "";
					// Each error line is followed by "\r\n", so the dialog shows one preset per
					// line.
					for (int Cterr = 0; Cterr < ErrList.Count; Cterr++)
						wholeErr = wholeErr + ErrList[Cterr] + "\r\n";

					MessageBox.Show(wholeErr, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				}
				// The XML is returned even when some presets failed, so callers get a partial list
				// rather than null.
				return MainElement;
			}
			catch (Exception ex)
			{
				// This catch handles failures outside the per-preset loop, such as the processor
				// cast.
				Log.WriteStringToLog(ex, "CreatePresetList");
				MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				// Null tells the caller that no preset list could be built at all, as opposed to
				// an empty PRESETS element.
				return null;
			}
		}
	}
}
