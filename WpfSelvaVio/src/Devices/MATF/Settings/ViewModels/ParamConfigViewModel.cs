/*
 * Exposes the processor's name, configuration and DC-in alarm settings as editable parameter view
 * models. Initialize wraps each processor value, registers the wrapper in _disposables, and
 * subscribes to Config.Value so that only the name fields that fit the configuration are visible.
 * RevertChanges resets each wrapper, and Apply stores them back into the processor, skipping
 * hidden name fields.
 */
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using SeldeVo.MATF;
using SeldeVo.MATF.Data;
using Wpf_SelvaVio.ViewModels;

namespace Wpf_SelvaVio.Devices.MATF.Settings.ViewModels
{
public class ParamConfigViewModel : MATFViewModelBase
{
	//parameter Name
	public StringParameterViewModel Name {get; private set; }
	/// <summary>
	/// Split halves of the name, shown instead of Name when Config is _2x4to2.
	/// </summary>
	public StringParameterViewModel Name_1_4 {get; private set; }
	public StringParameterViewModel Name_5_8 {get; private set; }
	//parameter Config
	public EnumParameterViewModel<DL_Config> Config {get; private set; }
	//parameter DcInAlarm.Enabled
	public BoolParameterViewModel DcInAlarmEnabled {get; private set; }
	//parameter DcInAlarm.Threshold
	public NumericParameterViewModel<ushort> DcInAlarmThreshold {get; private set; }

	/// <summary>
	/// Call this before any other member, because the properties are null until here.
	/// base.Initialize must set Processor first, since every wrapper is built from it.
	/// </summary>
	internal override void Initialize(Proc processor) {
		base.Initialize(processor);
			Name = new StringParameterViewModel(Processor.Name);
			_disposables.Add(Name);
			Name_1_4 = new StringParameterViewModel(Processor.Name_14);
			_disposables.Add(Name_1_4);
			Name_5_8 = new StringParameterViewModel(Processor.Name_58);
			_disposables.Add(Name_5_8);
			// Because of the as cast, a parameter of another type reaches the constructor as null.
			Config = new EnumParameterViewModel<DL_Config>(Processor.Parameters[ParameterId.CONFIG_CONFIG] as Norberio.Common.Data.EnumParameter<DL_Config>);
			_disposables.Add(Config);
			DcInAlarmEnabled = new BoolParameterViewModel(Processor.Parameters[ParameterId.VIN_ALARM_ENABLE] as Norberio.Common.Data.BoolParameter);
			_disposables.Add(DcInAlarmEnabled);
			DcInAlarmThreshold = new NumericParameterViewModel<ushort>(Processor.Parameters[ParameterId.VIN_ALARM_TH] as Norberio.Common.Data.NumericParameter<ushort>);
			_disposables.Add(DcInAlarmThreshold);

			// WhenAnyValue also fires for the current Config, so visibility is set right away.
			// With _8to4 only Name shows; with _2x4to2 only the two split names show. Other values
			// leave visibility as it is.
			this.WhenAnyValue(x => x.Config.Value).ObserveOn(RxApp.MainThreadScheduler).Subscribe(x => {
				switch (x) {
					case DL_Config._8to4: 
						Name.IsVisible = true;
						Name_1_4.IsVisible = Name_5_8.IsVisible = false;
						break;
					case DL_Config._2x4to2: 
						Name.IsVisible = false;
						Name_1_4.IsVisible = Name_5_8.IsVisible = true;
						break;
				}
			}).DisposeWith(_disposables);
	}
	#region Public methods

	public void RevertChanges() {
		Name.RevertChanges();
		Name_1_4.RevertChanges();
		Name_5_8.RevertChanges();
		Config.RevertChanges();
		DcInAlarmEnabled.RevertChanges();
		DcInAlarmThreshold.RevertChanges();
	}

	/// <summary>
	/// Returns true if any Store reports true. Because |= does not short-circuit, every visible
	/// parameter is stored. For example, if only Config changed and its Store returns true, res
	/// ends true. Hidden name fields are never written.
	/// </summary>
	public bool Apply() {
		bool res = false;
		if (Name.IsVisible) res |= Name.Store(Processor);
		if (Name_1_4.IsVisible) res |= Name_1_4.Store(Processor);
		if (Name_5_8.IsVisible) res |= Name_5_8.Store(Processor);
		res |= Config.Store(Processor);
		res |= DcInAlarmEnabled.Store(Processor);
		res |= DcInAlarmThreshold.Store(Processor);
		return res;
	}

	#endregion
}
}
