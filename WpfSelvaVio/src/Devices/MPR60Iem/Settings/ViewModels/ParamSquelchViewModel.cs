/*
 * Wraps the processor's squelch parameters in editable view models: squelch mode and level,
 * squelch on delay, noise squelch, pilot tone, tone squelch and its delay. It also keeps their
 * enabled states in step with the squelch mode and the IEM flag. Initialize builds the wrappers
 * and one subscription over IsIemEnabled and SquelchMode.Value, while SetParamNameViewModel feeds
 * IsIemEnabled from the name page. RevertChanges and Apply pass through all seven editors, so
 * Initialize must have run before them.
 */
namespace Wpf_SelvaVio.Devices.MPR60Iem.Settings.ViewModels
{
	using System;
	using System.Reactive.Linq;
	using ReactiveUI;
	using ReactiveUI.Fody.Helpers;
	using Norberio.Common.Data;
	using SeldeVo.MPR60Iem;
	using SeldeVo.MPR60Iem.Data;
	using Wpf_SelvaVio.ViewModels;

	public class ParamSquelchViewModel : MPR60IemViewModelBase
	{
		[Reactive]
		public bool IsIemEnabled { get; private set; }

		public EnumParameterViewModel<DL_SquelchMode> SquelchMode { get; private set; }

		public EnumParameterViewModel<DL_SquelchLevel> Squelch { get; private set; }

		public NumericParameterViewModel<ushort> SqOnDelay { get; private set; }

		public NumericParameterViewModel<byte> NoiseSquelch { get; private set; }

		public BoolParameterViewModel PilotTone { get; private set; }

		public EnumParameterViewModel<DL_Tsq> Tsq { get; private set; }

		public NumericParameterViewModel<ushort> TsqOnDelay { get; private set; }
		
		internal override void Initialize(Proc processor)
		{
			base.Initialize(processor);
			// Each parameter is looked up by id and cast with as, then its wrapper is added to
			// _disposables; all seven wrappers follow this pattern.
			SquelchMode = new EnumParameterViewModel<DL_SquelchMode>(
				Processor.Parameters[ParameterId.RF_SQUELCH_MODE] as EnumParameter<DL_SquelchMode>);
			_disposables.Add(SquelchMode);
			
			Squelch = new EnumParameterViewModel<DL_SquelchLevel>(
				Processor.Parameters[ParameterId.RF_SQUELCH_LEVEL] as EnumParameter<DL_SquelchLevel>);
			_disposables.Add(Squelch);
			
			SqOnDelay = new NumericParameterViewModel<ushort>(
				Processor.Parameters[ParameterId.RF_SQ_ON_DELAY] as UInt16Parameter);
			_disposables.Add(SqOnDelay);
			
			NoiseSquelch = new NumericParameterViewModel<byte>(
				Processor.Parameters[ParameterId.RF_NOISE_SQ_LEVEL] as UInt8Parameter);
			_disposables.Add(NoiseSquelch);
			
			PilotTone = new BoolParameterViewModel(
				Processor.Parameters[ParameterId.AUDIO_PILOT_TONE] as BoolParameter);
			_disposables.Add(PilotTone);
			
			Tsq = new EnumParameterViewModel<DL_Tsq>(
				Processor.Parameters[ParameterId.AUDIO_TSQ] as EnumParameter<DL_Tsq>);
			_disposables.Add(Tsq);
			
			TsqOnDelay = new NumericParameterViewModel<ushort>(
				Processor.Parameters[ParameterId.AUDIO_TSQ_ON_DELAY] as UInt16Parameter);
			_disposables.Add(TsqOnDelay);

			// Combining both inputs recomputes the enabled states when either the IEM flag or the
			// selected squelch mode changes, and WhenAnyValue also emits the current pair on
			// subscribing, so the states are set right after Initialize.
			_disposables.Add(this
				.WhenAnyValue(
					x => x.IsIemEnabled,
					x => x.SquelchMode.Value)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(x =>
				{
					// In IEM mode the level and on delay are enabled whatever the mode is;
					// NoiseSquelch, Tsq and TsqOnDelay are not touched here and keep the state
					// last set by the branch below.
					if (x.Item1)
					{
						Squelch.IsEnabled = true;
						SqOnDelay.IsEnabled = true;
						return;
					}

					// Outside IEM mode, every squelch control is usable only in User mode.
					var isSquelchMode = x.Item2 == DL_SquelchMode.User;
					Squelch.IsEnabled = isSquelchMode;
					SqOnDelay.IsEnabled = isSquelchMode;
					NoiseSquelch.IsEnabled = isSquelchMode;
					Tsq.IsEnabled = isSquelchMode;
					TsqOnDelay.IsEnabled = isSquelchMode;
				}));
		}

		/// <summary>
		/// IsIemModeSelected changes reach IsIemEnabled on the main thread and so re-run the
		/// enabled-state subscription set up in Initialize.
		/// </summary>
		internal void SetParamNameViewModel(ParamNameViewModel paramNameViewModel)
		{
			_disposables.Add(paramNameViewModel
				.WhenAnyValue(x => x.IsIemModeSelected)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(x =>
				{
					IsIemEnabled = x;
				}));
		}

		public void RevertChanges()
		{
			Tsq.RevertChanges();
			TsqOnDelay.RevertChanges();
			PilotTone.RevertChanges();
			SquelchMode.RevertChanges();
			Squelch.RevertChanges();
			SqOnDelay.RevertChanges();
			NoiseSquelch.RevertChanges();
		}

		/// <summary>
		/// Stores run in the same order as the reverts, and |= without short circuit sends every
		/// editor to the processor; the method returns true if any store returns true.
		/// </summary>
		public bool Apply()
		{
			var result = false;
			result |= Tsq.Store(Processor);
			result |= TsqOnDelay.Store(Processor);
			result |= PilotTone.Store(Processor);
			result |= SquelchMode.Store(Processor);
			result |= Squelch.Store(Processor);
			result |= SqOnDelay.Store(Processor);
			result |= NoiseSquelch.Store(Processor);
			return result;
		}
	}
}
