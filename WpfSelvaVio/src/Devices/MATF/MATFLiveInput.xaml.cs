/*
 * A WPF control that shows one processor input slot and, for detected optical slots, a two-channel
 * optical power bar. The constructor builds a LiveInputViewModel from the processor, slot and
 * settings saver, then configures the bar from processor config limits. It wires button and
 * name-box events to view model commands. On each activation it sets slot-state visibility, binds
 * view model properties to the controls and registers the warning dialog. The host drives drawing
 * through AssignRenderLayer and RefreshBar and pushes live readings with StatusRefresh, which
 * writes them into the ProviderBar proxy that barOpt reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Log.Core;
using ReactiveUI;
using Serilog.Events;
using SharpVectors.Converters;
using Norberio.Common.Data;
using SeldeVo.MATF;
using SeldeVo.MATF.Data;
using Wpf_SelvaVio.Devices.MATF.ViewModels;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MATF
{
	/// <summary>
	///     Logica di interazione per MATFLiveInput.xaml
	/// </summary>
	public partial class MATFLiveInput : IDisposable
	{
		/// <summary>
		/// Created only by InitializeBars for a detected optical slot and stays null otherwise;
		/// StatusRefresh writes to it under the same two conditions.
		/// </summary>
		private ProviderBar? _optPwrBarPropertyProxy;
		/// <summary>
		/// Read only by InitializeBars while the constructor runs; AssignRenderLayer changes
		/// barOpt.RenderRef directly without updating this property.
		/// </summary>
		public          UIElement? RenderLayer { get; set; }

		public MATFLiveInput() : this(null, null, null)
		{
		}

		public MATFLiveInput(Proc processor, InputSlot inputSlot, ISettingsSaver settingsSaver)
		{
			InitializeComponent();
			ViewModel = new LiveInputViewModel(processor, inputSlot, settingsSaver);
			// Runs after the view model is assigned because it reads ViewModel.InputSlot and
			// ViewModel.Processor.Config.
			InitializeBars();

			this.WhenActivated(d =>
			{
				// Detection state is read once per activation, not bound, so a change in state
				// shows only on the next activation.
				if (ViewModel.InputSlot.SlotDetectionState == SlotDetectionState.Detected)
				{
					this.btnPower.IsEnabled = true;
					this.txtName.Visibility = Visibility.Visible;
					this.txtSlotError.Visibility = Visibility.Collapsed;
				}
				else
				{
					this.btnPower.IsEnabled = false;
					this.txtName.Visibility = Visibility.Collapsed;
					this.txtSlotError.Visibility = Visibility.Visible;
					this.txtSlotError.Text = ViewModel.SlotErrorInfo;
					this.txtSlotError.Foreground = ViewModel.SlotErrorInfoForeground;
				}

				this.OneWayBind(ViewModel, vm => vm.InputSlot.NumericLabel, v => v.txtButtonLabel.Text)
					.DisposeWith(d);

				this.OneWayBind(ViewModel, vm => vm.PowerOnButtonLedColor, v => v.btnPower.Background)
					.DisposeWith(d);

				this.OneWayBind(ViewModel, vm => vm.IconSource, v => v.svgImage.UriSource)
					.DisposeWith(d);

				this.Bind(ViewModel, vm => vm.Name.Value, v => v.txtName.Text)
					.DisposeWith(d);

				// The name box is editable only while IsEditingName is true, so the converter
				// negates it into IsReadOnly.
				this.OneWayBind(ViewModel, vm => vm.IsEditingName, v => v.txtName.IsReadOnly, x => !x)
					.DisposeWith(d);

				this.OneWayBind(ViewModel, vm => vm.NameBackground, v => v.txtName.Background)
					.DisposeWith(d);

				// Uses the changed-value brush while the edited name differs from its stored
				// value, otherwise the normal parameter brush; both come from application
				// resources.
				this.OneWayBind(ViewModel, vm => vm.Name.IsChanged, v => v.txtName.Foreground,
					x => x ? (SolidColorBrush) Application.Current.FindResource("ForegroundParamValueChanged") : (SolidColorBrush) Application.Current.FindResource("ForegroundParamBrush"))
					.DisposeWith(d);

				this.OneWayBind(ViewModel, vm => vm.OverloadLedA, v => v.ledOverloadA.Fill)
					.DisposeWith(d);

				this.OneWayBind(ViewModel, vm => vm.OverloadLedB, v => v.ledOverloadB.Fill)
					.DisposeWith(d);

				// Shows the view model's warning text as a modal message box and sets a Unit
				// output so the interaction is answered.
				ViewModel.ShowWarningInteraction.RegisterHandler(interaction =>
					{
						MyMessageBox.Show(interaction.Input, MessageBoxButton.OK, MessageBoxImage.Warning);
						interaction.SetOutput(Unit.Default);
					})
					.DisposeWith(d);
			});

			// These event subscriptions are made once in the constructor, not per activation, so
			// they are not tied to the activation disposables.
			this.btnPower.Events()
				.MouseDoubleClick
				.Select(_ => Unit.Default)
				.InvokeCommand(ViewModel, vm => vm.ToggleInputStateCommand);

			this.txtName.Events()
				.MouseDoubleClick
				.Select(_ => Unit.Default)
				.Subscribe(x => ViewModel.NameEditing(true));

			this.txtName.Events()
				.LostFocus
				.Select(_ => Unit.Default)
				.Subscribe(x => ViewModel.NameEditing(false));

			// Return commits the name through WriteName, and Escape leaves edit mode without
			// writing; other keys pass through untouched.
			this.txtName.Events().PreviewKeyDown.Subscribe(x =>
			{
				switch (x.Key)
				{
					case Key.Return:
						ViewModel.WriteName();
						break;
					case Key.Escape:
						ViewModel.NameEditing(false);
						break;
				}
			});
		}

		private void InitializeBars()
		{
			if (ViewModel.InputSlot.SlotDetectionState != SlotDetectionState.Detected)
				return;

			if (ViewModel.InputSlot.InputSlotType == InputSlotType.Optical)
			{
				var brushesList = new List<Brush>(3) {Brushes.Red, Brushes.Yellow, Brushes.Green};
				// Three brushes in order red, yellow, green for the bar's colouring.
				barOpt.BrushesList = brushesList;
				barOpt.RenderRef   = RenderLayer;
				barOpt.Maximum     = 1.0;
				barOpt.Minimum     = -1.52288;

				barOpt.ShowSquelchValue = false;
				barOpt.IsVertical       = false;
				barOpt.IsPwrBar         = true;
				barOpt.IsMono           = false;
				barOpt.IsDevBar         = false;
				barOpt.ShowRange        = false;
				barOpt.ShowSquelchValue = false;

				// Index 0 holds channel A thresholds and index 1 channel B, both using this slot's
				// entry in OpticalPowerLimits. The order is lost power (red), per-channel minimum
				// (yellow), per-channel maximum (green), overload power (yellow), then 1 (red).
				barOpt.MultiColorBarItems[0] = new List<MultiColorBarItem>(5)
				{
					new MultiColorBarItem(ViewModel.Processor.Config.LostPower_db, Colors.Red, true),
					new MultiColorBarItem(ViewModel.Processor.Config.OpticalPowerLimits[(int) ViewModel.InputSlot.InputSlotId].MinimumA_dB, Colors.Yellow, true),
					new MultiColorBarItem(ViewModel.Processor.Config.OpticalPowerLimits[(int) ViewModel.InputSlot.InputSlotId].MaximumA_dB, Colors.Green, true),
					new MultiColorBarItem(ViewModel.Processor.Config.OverloadPower_db, Colors.Yellow, false),
					new MultiColorBarItem(1, Colors.Red, false)
				};

				barOpt.MultiColorBarItems[1] = new List<MultiColorBarItem>(5)
				{
					new MultiColorBarItem(ViewModel.Processor.Config.LostPower_db, Colors.Red, true),
					new MultiColorBarItem(ViewModel.Processor.Config.OpticalPowerLimits[(int) ViewModel.InputSlot.InputSlotId].MinimumB_dB, Colors.Yellow, true),
					new MultiColorBarItem(ViewModel.Processor.Config.OpticalPowerLimits[(int) ViewModel.InputSlot.InputSlotId].MaximumB_dB, Colors.Green, true),
					new MultiColorBarItem(ViewModel.Processor.Config.OverloadPower_db, Colors.Yellow, false),
					new MultiColorBarItem(1, Colors.Red, false)
				};

				// The proxy is shared with barOpt so StatusRefresh can set bar values without
				// touching the bar itself.
				_optPwrBarPropertyProxy = new ProviderBar();
				barOpt.PropertyProxy    = _optPwrBarPropertyProxy;
				gridBar.Visibility      = Visibility.Visible;
			}
			else
			{
				// Hidden rather than Collapsed, so the bar area keeps its layout space on
				// non-optical slots.
				gridBar.Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		///     Cambia il renderLayer assegnato
		/// </summary>
		/// <param name="renderLayer">il renderLayer a cui far riferimento</param>
		internal void AssignRenderLayer(UIElement renderLayer)
		{
			barOpt.RenderRef = renderLayer;
		}

		/// <summary>
		///     Ridefinisce le dimensioni di font per tutti gli oggetti.
		/// </summary>
		/// <param name="fontSize">dimensione del font</param>
		internal void SetFontSize(double fontSize)
		{
			// Offsets keep the sizes in step; for fontSize 12 the button gets 18, the label 14,
			// and the name and error text 12.
			btnPower.FontSize                = fontSize + 6.0;
			txtButtonLabel.FontSize          = fontSize + 2.0;
			txtName.FontSize                 = fontSize;
			txtSlotError.FontSize            = fontSize;
		}

		/// <summary>
		///     Aggiorna la grafica del controllo in funzione dello stato.
		/// </summary>
		/// <param name="parent">da cosa si prende la width e l'height</param>
		/// <param name="bkgContext">oggetto grafico su cui disegnare</param>
		internal void RefreshBar(UserControl parent, WriteableBitmap? bkgContext)
		{
			if (ViewModel.InputSlot.SlotDetectionState != SlotDetectionState.Detected)
				return;

			if (bkgContext != null && ViewModel.InputSlot.InputSlotType == InputSlotType.Optical)
			{
				// Finds this control's origin in the render layer's coordinates so the clear
				// matches where the bar is drawn. For position (10, 20) and size 100×30 the
				// rectangle spans 10,20 to 110,50 and is cleared to transparent before barOpt
				// redraws.
				var position = TranslatePoint(new Point(0d, 0d), barOpt.RenderRef);
				bkgContext.FillRectangle((int) position.X,
					(int) position.Y,
					(int) (position.X + ActualWidth),
					(int) (position.Y + ActualHeight),
					Colors.Transparent);
				barOpt.Refresh(bkgContext);
			}
		}

		/// <summary>
		///     aggiorna il controllo con lo stato dell'ingresso
		/// </summary>
		internal void StatusRefresh()
		{
			if (ViewModel.InputSlot.SlotDetectionState != SlotDetectionState.Detected)
				return;

			if (ViewModel.InputSlot.InputSlotType == InputSlotType.Optical)
			{
				// The slot id selects both this slot's status entry and, in InitializeBars, its
				// power limits.
				var id = (int) ViewModel.InputSlot.InputSlotId;
				if (ViewModel.InputSlot.IsOn.Value)
				{
					// Element 0 drives the left (A) bar and element 1 the right (B) bar, matching
					// the A/B threshold lists.
					_optPwrBarPropertyProxy.LeftBarValue  = ViewModel.Processor.Status.InputStatuses[id].OpticalPower_dB[0];
					_optPwrBarPropertyProxy.RightBarValue = ViewModel.Processor.Status.InputStatuses[id].OpticalPower_dB[1];
					// The shown range covers both channels. For minima -20 and -18 and maxima -5
					// and -7, RangeMin is -20 and RangeMax is -5.
					barOpt.RangeMin = Math.Min(ViewModel.Processor.Status.InputStatuses[id].OpticalPowerRangeMinimum[0],
						ViewModel.Processor.Status.InputStatuses[id].OpticalPowerRangeMinimum[1]);
					barOpt.RangeMax = Math.Max(ViewModel.Processor.Status.InputStatuses[id].OpticalPowerRangeMaximum[0],
						ViewModel.Processor.Status.InputStatuses[id].OpticalPowerRangeMaximum[1]);
					// Logs the OpticalPower values at Verbose level, not the _dB values sent to
					// the bar.
					LogWrapper.LogMessage(
						LogEventLevel.Verbose,
						LogDomains.ID.Devices,
						LogEvents.Devices.DATA,
						"{Device:l}: Slot{i} - OptA = {levelA}, OptB = {levelB}.",
						new object[]
						{
							ViewModel.Processor.Parent.LogId,
							id,
							ViewModel.Processor.Status.InputStatuses[id].OpticalPower[0],
							ViewModel.Processor.Status.InputStatuses[id].OpticalPower[1]
						});
				}
				else
				{
					// While the input is off, both bars are set to a fixed -40.0 instead of live
					// readings.
					_optPwrBarPropertyProxy.LeftBarValue  = -40.0;
					_optPwrBarPropertyProxy.RightBarValue = -40.0;
				}
			}
		}

		#region IDisposable

		public void Dispose()
		{
			// Disposes only the view model; the controls and event subscriptions are left as they
			// are.
			ViewModel.Dispose();
		}

		#endregion
	}
}
