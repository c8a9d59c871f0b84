/*
 * Builds the RF settings page state for one processor. Initialize wraps the antenna tip, IFB
 * legacy, frequency plan and plan text parameters in view models, some editable and some
 * read-only, and creates a tunable channel view model for the processor's receiver. The antenna
 * tip string is watched and turned into both display text and a brush. SetParamNameViewModel
 * copies the name page's IEM mode flag into IsIemEnabled. RevertChanges and Apply then pass
 * through to the three editable parts, so Initialize must run before them or those members are
 * still null.
 */
namespace Wpf_SelvaVio.Devices.MPR60Iem.Settings.ViewModels
{
	using System;
	using System.Reactive.Linq;
	using System.Windows.Media;
	using ReactiveUI;
	using ReactiveUI.Fody.Helpers;
	using Norberio.Common.Data;
	using SeldeVo.MPR60Iem;
	using SeldeVo.MPR60Iem.Data;
	using Wpf_SelvaVio.Plugin.ViewModels;
	using Wpf_SelvaVio.ViewModels;

	public class ParamRfViewModel : MPR60IemViewModelBase
	{
		/// <summary>
		/// Kept as a field so that WhenAnyValue can follow changes to its Value; it is taken from
		/// the parameter table with an as cast.
		/// </summary>
		private StringParameter AntennaTipParameter;

		public TunableChannelViewModel TunableChannelViewModel { get; private set; }

		[Reactive]
		public string AntennaTip { get; private set; }

		[Reactive]
		public Brush AntennaTipBrush { get; private set; }

		public EnumParameterViewModel<DL_IfbLegacy> IfbLegacy { get; private set; }

		[Reactive]
		public bool IsIemEnabled { get; private set; }

		public EnumParameterViewModel<DL_FreqPlan> FreqPlan { get; private set; }

		public ReadOnlyStringParameterViewModel<string> FreqPlanTitle { get; private set; }

		public ReadOnlyStringParameterViewModel<string> FreqPlanDescription { get; private set; }

		internal override void Initialize(Proc processor)
		{
			base.Initialize(processor);

			// The processor is passed for two constructor arguments, followed by its receiver and
			// 0, and the result joins the other wrappers in _disposables.
			TunableChannelViewModel = new TunableChannelViewModel(
				processor,
				processor,
				processor.Receiver,
				0);
			_disposables.Add(TunableChannelViewModel);

			AntennaTipParameter = Processor.Parameters[ParameterId.RF_ANTENNA_TIP] as StringParameter;
			// Each new antenna tip value is handled on the main thread scheduler, because the
			// properties set here and the new brush object are consumed by WPF bindings.
			this
				.WhenAnyValue(x => x.AntennaTipParameter.Value)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(x =>
				{
					AntennaTip = x;
					try
					{
						// ColorConverter accepts WPF colour strings such as a named colour or a
						// #RRGGBB code; any value it rejects, or that cannot be cast to Color,
						// lands in the catch and gives a transparent brush instead of throwing out
						// of the subscription.
						AntennaTipBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(x));
					}
					catch
					{
						AntennaTipBrush = Brushes.Transparent;
					}
				});

			IfbLegacy = new EnumParameterViewModel<DL_IfbLegacy>(
				Processor.Parameters[ParameterId.AUDIO_IFB_LEGACY] as EnumParameter<DL_IfbLegacy>);
			_disposables.Add(IfbLegacy);
			// Clearing first leaves exactly the sixteen values below, in this order, as the
			// selectable choices, whatever list the wrapper started with.
			IfbLegacy.Items.Clear();
			IfbLegacy.AddItem(DL_IfbLegacy.AutoSetup);        // 0
			IfbLegacy.AddItem(DL_IfbLegacy.Tx6EnsWb);   // 1
			IfbLegacy.AddItem(DL_IfbLegacy.Tx6EnsNb);   // 2
			IfbLegacy.AddItem(DL_IfbLegacy.Tx4EnrWb);   // 5
			IfbLegacy.AddItem(DL_IfbLegacy.Tx4EnrNb);   // 6
			IfbLegacy.AddItem(DL_IfbLegacy.Tx4EncWb);   // 9
			IfbLegacy.AddItem(DL_IfbLegacy.Tx4EncNb);   // 10
			IfbLegacy.AddItem(DL_IfbLegacy.Tx6JnsWb);
			IfbLegacy.AddItem(DL_IfbLegacy.Tx6JnsNb);
			IfbLegacy.AddItem(DL_IfbLegacy.Tx4JnrWb);
			IfbLegacy.AddItem(DL_IfbLegacy.Tx4JnrNb);
			IfbLegacy.AddItem(DL_IfbLegacy.Tx4JncWb);
			IfbLegacy.AddItem(DL_IfbLegacy.Tx4JncNb);
			IfbLegacy.AddItem(DL_IfbLegacy.Sen);
			IfbLegacy.AddItem(DL_IfbLegacy.Evo);
			IfbLegacy.AddItem(DL_IfbLegacy.MtkMpr50Ifb);

			FreqPlan = new EnumParameterViewModel<DL_FreqPlan>(
				Processor.Parameters[ParameterId.MISC_FREQ_PLAN] as EnumParameter<DL_FreqPlan>);
			_disposables.Add(FreqPlan);
			// Null or empty plan text is shown as a dash, so "" displays "-"; these two wrappers
			// are read-only and take no part in RevertChanges or Apply.
			FreqPlanTitle = new ReadOnlyStringParameterViewModel<string>(
				Processor.Parameters[ParameterId.MISC_FREQ_PLAN_TITLE] as StringParameter,
				x => string.IsNullOrEmpty(x) ? "-" : x);
			_disposables.Add(FreqPlanTitle);
			FreqPlanDescription = new ReadOnlyStringParameterViewModel<string>(
				Processor.Parameters[ParameterId.MISC_FREQ_PLAN_DESCR] as StringParameter,
				x => string.IsNullOrEmpty(x) ? "-" : x);
			_disposables.Add(FreqPlanDescription);
		}

		internal void SetParamNameViewModel(ParamNameViewModel paramNameViewModel)
		{
			// Each IsIemModeSelected change is copied to IsIemEnabled on the main thread
			// scheduler, and the subscription is kept in _disposables.
			_disposables.Add(paramNameViewModel
				.WhenAnyValue(x => x.IsIemModeSelected)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(x =>
				{
					IsIemEnabled = x;
				}));
		}

		/// <summary>
		/// Restores the channel, IFB legacy and frequency plan editors; the read-only plan text and
		/// the antenna tip have nothing to undo.
		/// </summary>
		public void RevertChanges()
		{
			TunableChannelViewModel.RevertChanges();
			IfbLegacy.RevertChanges();
			FreqPlan.RevertChanges();
		}

		public bool Apply()
		{
			// The non-short-circuit |= makes every store run even after one returns true, and the
			// result is true when at least one part reports true; for example, false, true, false
			// gives true.
			var result = false;
			result |= TunableChannelViewModel.ApplyAsync();
			result |= IfbLegacy.Store(Processor);
			result |= FreqPlan.Store(Processor);
			return result;
		}
	}
}
