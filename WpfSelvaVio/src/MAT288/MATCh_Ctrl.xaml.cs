/*
 * Code-behind for a WPF user control that shows one channel of a MAT288 device: eight antenna
 * buttons with name labels, AC/DC LEDs, a temperature label, and RF level bars with overload LEDs.
 * The constructor wires up the bars and the button array. Init then binds the device and its
 * processor, and SetMatrixConfig switches between an eight-antenna layout and a four-antenna half
 * chosen by _IndexCh. Loaded attaches device, processor and antenna events; Unloaded and Dispose
 * detach them, and _Attached prevents a second subscription. StatusRefresh polls the processor and
 * writes a control only when its cached copy differs, while SizeProposed and StepSize snap
 * resizing to grid steps 4, 5 and 6, which set fonts, background and scaled child positions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using Wpf_SelvaVio.Devices;
using Wpf_SelvaVio.Plugin;
using Wpf_SelvaVio.Plugin.Remote;
using Wpf_SelvaVio.Plugin;
using Norberio.Protocol;
using SeldeVo;
using SeldeVo.MAT2xx;
using Norberio.RemoteControl;

namespace Wpf_SelvaVio.MAT288
{
	/// <summary>
	/// Logica di interazione per MATCh_Ctrl.xaml
	/// </summary>
	
	public partial class MATCh_Ctrl : UserControl, IChannelInterface, IDisposable
	{
		/// <summary>
		/// Holds the active matrix layout, defaulting to Ch1_3_5_7. The constructor overwrites it
		/// from the processor's Matrix, and every SetMatrixConfig call sets it again; DefaultWidth,
		/// SetModifyStatus and SetStepSize read it.
		/// </summary>
		public static readonly DependencyProperty ConfigProperty = DependencyProperty.Register("Config", typeof(TIProc.MatrixSel), typeof(MATCh_Ctrl), new PropertyMetadata(TIProc.MatrixSel.Ch1_3_5_7));

		/// <summary>
		/// Raised after ForceResize_Click changes Height, so a host can lay the control out again.
		/// </summary>
		public event EventHandler ResizeEvent;
		public int IDDev { get { return _IDDev; } set { _IDDev = value; } }
		public bool ShowBatteryPercentage { get; set; }
		public bool Attached { get { return _Attached; } }
		/// <summary>
		/// Value holders for the RF bars. StatusRefresh writes LeftBarValue and RightBarValue into
		/// them, and the bars read them through the PropertyProxy set in the constructor.
		/// </summary>
		private ProviderBar _AfLeftBarPropertyProxy;
		private ProviderBar _AfRightBarPropertyProxy;
		public SeldeVo.MAT2xx.MAT288 _device;
		private Proc288 _proc;
		private bool _Attached = false;
		private int _IndexCh;
		/// <summary>
		/// The eight antenna buttons in the order 1A..4A, 1B..4B. SetMatrixConfig numbers them
		/// through this array and UpdateSlaveControlMode enables or disables all of them.
		/// </summary>
		private NewButton[] _buttons;
		private object _DeviceInterface;
		private object DeviceInterface { get { return _DeviceInterface; } }
		public System.Windows.Controls.ContextMenu ChContextMenu { get { return RootGrid.ContextMenu; } }
		public string DeviceName = "";
		/// <summary>
		/// Last LED colour written to each antenna button. StatusRefresh compares against it so
		/// State is assigned only when the colour changes, and the empty start value makes the
		/// first refresh write every button it reaches.
		/// </summary>
		private string _1AState = "";
		private string _2AState = "";
		private string _3AState = "";
		private string _4AState = "";
		private string _1BState = "";
		private string _2BState = "";
		private string _3BState = "";
		private string _4BState = "";
		/// <summary>
		/// Last written state of the AC/DC LEDs for the eight-antenna layout (plain names) and the
		/// four-antenna layout (the 42 names), followed by the four RF overload LEDs.
		/// </summary>
		private string _ACLedState = "";
		private string _DCLedState = "";
		private string _42ACLedState = "";
		private string _42DCLedState = "";
		private string _AFLedLeftAState = "";
		private string _AFLedRightAState = "";
		private string _AFLedLeftBState = "";
		private string _AFLedRightBState = "";
		/// <summary>
		/// Last antenna name written to each label; StatusRefresh updates a label's Content only
		/// when the processor's name differs from this copy.
		/// </summary>
		private string _txtlb1A = "";
		private string _txtlb2A = "";
		private string _txtlb3A = "";
		private string _txtlb4A = "";
		private string _txtlb1B = "";
		private string _txtlb2B = "";
		private string _txtlb3B = "";
		private string _txtlb4B = "";
		/// <summary>
		/// Matrix layout last applied. StatusRefresh calls SetMatrixConfig when the processor's
		/// Matrix differs from it; it stays Unknown until Init records a real layout.
		/// </summary>
		private TIProc.MatrixSel PrecMatrixsel = TIProc.MatrixSel.Unknown;
		private string _Name = "";
		/// <summary>
		/// 127 is the sbyte maximum, so the temperature label is written on the first refresh
		/// unless the device reports exactly 127.
		/// </summary>
		private sbyte _Temp = 127;
		private sbyte _42Temp = 127;
		private bool _monitored = false;
		/// <summary>
		/// Selection flag; its setter redraws the selection rectangle and mirrors the value onto
		/// the device interface.
		/// </summary>
		private bool _clicked = false;
		private WriteableBitmap bkgContext;
		private UIElement _RenderLayer;
		/// <summary>
		/// Stays -1 until a host assigns IDDev.
		/// </summary>
		private int _IDDev = -1;
		public bool Monitored
		{
			get { return _monitored; }
			set
			{
				_monitored = value;
			}
		}
		public bool Clicked
		{
			get { return _clicked; }
			set
			{
				// Only a real change runs ShowClickedRect, so repeated assignments do not repeat
				// the reflection lookup.
				if (_clicked != value)
				{
					_clicked = value;
					ShowClickedRect();
				}
			}
		}
		/// <summary>
		/// Grid step of the control, where 4 is the base size. SetStepSize has fonts for 5 and 6;
		/// any other value gets the base fonts but its own size from the step formula.
		/// </summary>
		private int _StepSize = 4;
		public int StepSize
		{
			get { return _StepSize; }
			set
			{
				// Changing the step recomputes size, fonts and background and also scales child
				// positions, because SetStepSize defaults RecalcChild to true.
				if (_StepSize != value)
				{
					_StepSize = value;
					SetStepSize();
				}
			}
		}
		public SeldeVo.MAT2xx.TIProc.MatrixSel Config { get { return (TIProc.MatrixSel)GetValue(ConfigProperty); } set { SetValue(ConfigProperty, value); } }

		private double _DefaultWidth = 118; //Il width del device
		/// <summary>
		/// The eight-antenna layouts span two device widths, so 118 is reported as 236. Only the
		/// four-antenna half (Ch1_4_5_8_2) reports the single 118.
		/// </summary>
		public double DefaultWidth
		{
			get { if (Config != TIProc.MatrixSel.Ch1_4_5_8_2) { return _DefaultWidth * 2; } else { return _DefaultWidth; } }
			set { _DefaultWidth = value; }
		}
		private double _DefaultHeight = 191; //l'altezzadel device
		public double DefaultHeight
		{
			get { return _DefaultHeight; }
			set { _DefaultHeight = value; }
		}
		/// <summary>
		/// Last size passed to SizeProposed. It starts at -1 so the first proposal with positive
		/// sizes is evaluated.
		/// </summary>
		private double _precProposedWidth = -1;
		private double _precProposedHeight = -1;
		/// <summary>
		/// Shared drawing surface. The setter forwards it to both RF bars as RenderRef, and
		/// InternalRefresh translates this control's origin into its coordinates.
		/// </summary>
		public UIElement RenderLayer
		{
			get
			{
				try
				{
					return _RenderLayer;
				}
				catch (Exception ex)
				{
					Log.WriteStringToLog(ex, "RenderLayer");
					return null;
				}
			}
			set
			{
				try
				{
					_RenderLayer = value;
					this.barAfLeft.RenderRef = _RenderLayer;
					this.barAfRight.RenderRef = _RenderLayer;
				}
				catch (Exception ex)
				{
					Log.WriteStringToLog(ex, "RenderLayer");
					_RenderLayer = null;
				}
			}
		}
		/// <summary>
		/// Keeps the bitmap for later refreshes and immediately redraws this control's area onto
		/// it.
		/// </summary>
		public void Refresh(WriteableBitmap drawingContext)
		{
			this.bkgContext = drawingContext;
			InternalRefresh();
		}

		private void InternalRefresh()
		{
			if (bkgContext != null)
			{
				// Origin of this control in the render layer's coordinates, so the cleared
				// rectangle and the bars land at the control's on-screen position.
				var x1 = this.TranslatePoint(new Point(0, 0), barAfLeft.RenderRef);

				// Clears the control's rectangle to fully transparent (alpha 0) before the bars
				// draw, so earlier bar frames do not remain. The arguments are two corner points,
				// which is why ActualWidth and ActualHeight are added to the origin.
				bkgContext.FillRectangle((Int32)x1.X, (Int32)x1.Y, (Int32)(x1.X + this.ActualWidth), (Int32)(x1.Y + this.ActualHeight), System.Windows.Media.Color.FromArgb(0, 0xFF, 255, 255));
				barAfLeft.Refresh(bkgContext);
				// The right bar is collapsed in the four-antenna layout, so it is drawn only when
				// visible. The left bar is drawn on every call.
				if (barAfRight.Visibility == Visibility.Visible)
					barAfRight.Refresh(bkgContext);
			}
		}

		/// <summary>
		/// Order matters here. InitializeComponent must run before any named element is touched,
		/// and _buttons must be filled before Init because Init calls SetMatrixConfig, which
		/// numbers the buttons. _IndexCh is set only after Init, so the constructor applies the
		/// matrix again once the channel index is known.
		/// </summary>
		public MATCh_Ctrl(SeldeVo.MAT2xx.MAT288 device, int indexCh, object deviceInterface)
		{
			InitializeComponent();

			_DeviceInterface = deviceInterface;

			// Index is the read-only IChannelInterface value; _IndexCh holds the same number and
			// is the one used for layout decisions.
			Index = indexCh;
			_AfLeftBarPropertyProxy = new ProviderBar();
			_AfRightBarPropertyProxy = new ProviderBar();


			// One red-yellow-green brush list is shared by both bars.
			List<Brush> brushes = new List<Brush>();
			brushes.Add(Brushes.Red);
			brushes.Add(Brushes.Yellow);
			brushes.Add(Brushes.Green);

			barAfLeft.BrushesList = brushes;
			// _RenderLayer is still null at this point; the RenderLayer setter passes the real
			// layer to both bars later.
			barAfLeft.RenderRef = RenderLayer;

			// Bar scale runs from -40 to 10. StatusRefresh turns an overload LED red once a value
			// reaches this Maximum of 10.
			barAfLeft.Maximum = 10;
			barAfLeft.Minimum = -40;
			barAfLeft.PeakHeight = 100;

			barAfRight.BrushesList = brushes;
			barAfRight.RenderRef = RenderLayer;
			barAfRight.Maximum = 10;
			barAfRight.Minimum = -40;
			barAfRight.PeakHeight = 100;


			_buttons = new NewButton[8];
			_buttons[0] = _btn1A;
			_buttons[1] = _btn2A;
			_buttons[2] = _btn3A;
			_buttons[3] = _btn4A;
			_buttons[4] = _btn1B;
			_buttons[5] = _btn2B;
			_buttons[6] = _btn3B;
			_buttons[7] = _btn4B;

			barAfLeft.PropertyProxy = _AfLeftBarPropertyProxy;
			barAfRight.PropertyProxy = _AfRightBarPropertyProxy;

			Init(device);
			_IndexCh = indexCh;

			// Applied again because the SetMatrixConfig inside Init ran while _IndexCh was still
			// 0. For channel 1 in Ch1_4_5_8_2, this renumbers the buttons to 5..8.
			this.Config = ((TIProc)_proc).Matrix;
			SetMatrixConfig(this.Config);

			// Shows the device model name in the ID label.
			this.InitDeviceId(_lIDDev);
		}
		/// <summary>
		/// Binds the control to a device. When the device changes, handlers are first detached from
		/// the old one, while DetachEvents still sees the old _device and _proc. It then stores the
		/// new device, takes its main processor as Proc288 and applies that processor's matrix
		/// layout. Handlers for the new device are added only by AttachEvents.
		/// </summary>
		public void Init(SeldeVo.MAT2xx.MAT288 Device)
		{
			
			if (_device != Device) //Cambio il device controllato...
			{
				DetachEvents();	//Sgancio gli eventi dal device precedente
			}

			_device = Device;	//Leggo il puntatore al device corrente
			if (_device != null)
			{
				_proc = (Proc288)_device.MainProcessor;
				SetMatrixConfig(_proc.Matrix);
				// Recording the layout stops the next StatusRefresh from applying it a second
				// time.
				PrecMatrixsel = (SeldeVo.MAT2xx.TIProc.MatrixSel)(_proc.Matrix);
			}		
		}
		protected void InitDeviceId(System.Windows.Controls.Label label)
		{
			if (_device != null)
			{
				label.Content = SeldeVo.WDevice.GetDeviceModelName(((SeldeVo.WDevice)_device).DeviceModel);
			}
		}

		/// <summary>
		/// Polled refresh of the UI from the processor's status. It returns early for a hidden
		/// control or a closed port. Otherwise each field is compared with its cached copy and the
		/// control is written only on change. Any exception is logged and swallowed, which leaves
		/// the remaining fields of that pass unrefreshed.
		/// </summary>
		public void StatusRefresh()
		{
			try
			{
				if (!this.IsVisible)	//Se il controllo non č visibile
					return;				//Non aggiorno lo stato

				if (!((SeldeVo.WDevice)_device).IsPortOpened)
					return;

				if (_Name != ((SeldeVo.MAT2xx.TIProc)_proc).Name.Value)
				{
					_Name = ((SeldeVo.MAT2xx.TIProc)_proc).Name.Value;
					m_lTitle.Text = _Name;
				}

				if (m_Lock.IsLocked != ((SeldeVo.MAT2xx.TIProc)_proc).Status.Locked)
					m_Lock.IsLocked = ((SeldeVo.MAT2xx.TIProc)_proc).Status.Locked;

				// Handles up to eight antennas, stopping early when the status antenna list is
				// shorter.
				for (int index = 0; index < 8; ++index)
				{
					if (index >= ((SeldeVo.MAT2xx.TIProc)_proc).Status.Antennas.Count)
						break;
					else
					{
						string str = "black";
						// LED colours not listed in this switch stay black.
						switch (((SeldeVo.MAT2xx.TIProc)_proc).Status.Antennas[index].Led)
						{
							case TIProc.DevStatus.Ant.LedColor.Off:
								str = "black";
								break;
							case TIProc.DevStatus.Ant.LedColor.Green:
								str = "green";
								break;
							case TIProc.DevStatus.Ant.LedColor.Blue:
								str = "blue";
								break;
							case TIProc.DevStatus.Ant.LedColor.Red:
								str = "red";
								break;
						}


						// Eight-antenna layouts map antenna index 0..7 one-to-one onto buttons
						// 1A..4A, 1B..4B. Each button caches its colour and its label text
						// separately.
						if (((SeldeVo.MAT2xx.TIProc)_proc).Matrix != TIProc.MatrixSel.Ch1_4_5_8_2)
						{
							switch (index)
							{
								case 0:
									if (_1AState != str)
									{
										_btn1A.State = str;
										_1AState = str;
									}
									if (_txtlb1A != ((SeldeVo.MAT2xx.TIProc)_proc).Antennas[index].Name.Value)
										_lb1A.Content = _txtlb1A = ((SeldeVo.MAT2xx.TIProc)_proc).Antennas[index].Name.Value;
									break;
								case 1:
									if (_2AState != str)
									{
										_btn2A.State = str;
										_2AState = _btn2A.State;
									}
									if (_txtlb2A != ((SeldeVo.MAT2xx.TIProc)_proc).Antennas[index].Name.Value)
										_lb2A.Content = _txtlb2A = ((SeldeVo.MAT2xx.TIProc)_proc).Antennas[index].Name.Value;
									break;
								case 2:
									if (_3AState != str)
									{
										_btn3A.State = str;
										_3AState = _btn3A.State;
									}
									if (_txtlb3A != ((SeldeVo.MAT2xx.TIProc)_proc).Antennas[index].Name.Value)
										_lb3A.Content = _txtlb3A = ((SeldeVo.MAT2xx.TIProc)_proc).Antennas[index].Name.Value;
									break;
								case 3:
									if (_4AState != str)
									{
										_btn4A.State = str;
										_4AState = _btn4A.State;
									}
									if (_txtlb4A != ((SeldeVo.MAT2xx.TIProc)_proc).Antennas[index].Name.Value)
										_lb4A.Content = _txtlb4A = ((SeldeVo.MAT2xx.TIProc)_proc).Antennas[index].Name.Value;
									break;
								case 4:
									if (_1BState != str)
									{
										_btn1B.State = str;
										_1BState = _btn1B.State;
									}
									if (_txtlb1B != ((SeldeVo.MAT2xx.TIProc)_proc).Antennas[index].Name.Value)
										_lb1B.Content = _txtlb1B = ((SeldeVo.MAT2xx.TIProc)_proc).Antennas[index].Name.Value;
									break;
								case 5:
									if (_2BState != str)
									{
										_btn2B.State = str;
										_2BState = _btn2B.State;
									}
									if (_txtlb2B != ((SeldeVo.MAT2xx.TIProc)_proc).Antennas[index].Name.Value)
										_lb2B.Content = _txtlb2B = ((SeldeVo.MAT2xx.TIProc)_proc).Antennas[index].Name.Value;
									break;
								case 6:
									if (_3BState != str)
									{
										_btn3B.State = str;
										_3BState = _btn3B.State;
									}
									if (_txtlb3B != ((SeldeVo.MAT2xx.TIProc)_proc).Antennas[index].Name.Value)
										_lb3B.Content = _txtlb3B = ((SeldeVo.MAT2xx.TIProc)_proc).Antennas[index].Name.Value;
									break;
								case 7:
									if (_4BState != str)
									{
										_btn4B.State = str;
										_4BState = _btn4B.State;
									}
									if (_txtlb4B != ((SeldeVo.MAT2xx.TIProc)_proc).Antennas[index].Name.Value)
										_lb4B.Content = _txtlb4B = ((SeldeVo.MAT2xx.TIProc)_proc).Antennas[index].Name.Value;
									break;
							}
						}
						else if (_IndexCh == 1)
						{
							// Second channel of the four-antenna split: antennas 4..7 are shown on
							// the A-row buttons, so antenna index 6 lands on _btn3A. Indexes 0..3
							// match no case here.
							switch (index)
							{
								case 4:
									if (_1AState != str)
									{
										_btn1A.State = str;
										_1AState = str;
									}
									if (_txtlb1A != ((SeldeVo.MAT2xx.TIProc)_proc).Antennas[index].Name.Value)
										_lb1A.Content = _txtlb1A = ((SeldeVo.MAT2xx.TIProc)_proc).Antennas[index].Name.Value;
									break;
								case 5:
									if (_2AState != str)
									{
										_btn2A.State = str;
										_2AState = _btn2A.State;
									}
									if (_txtlb2A != ((SeldeVo.MAT2xx.TIProc)_proc).Antennas[index].Name.Value)
										_lb2A.Content = _txtlb2A = ((SeldeVo.MAT2xx.TIProc)_proc).Antennas[index].Name.Value;
									break;
								case 6:
									if (_3AState != str)
									{
										_btn3A.State = str;
										_3AState = _btn3A.State;
									}
									if (_txtlb3A != ((SeldeVo.MAT2xx.TIProc)_proc).Antennas[index].Name.Value)
										_lb3A.Content = _txtlb3A = ((SeldeVo.MAT2xx.TIProc)_proc).Antennas[index].Name.Value;
									break;
								case 7:
									if (_4AState != str)
									{
										_btn4A.State = str;
										_4AState = _btn4A.State;
									}
									if (_txtlb4A != ((SeldeVo.MAT2xx.TIProc)_proc).Antennas[index].Name.Value)
										_lb4A.Content = _txtlb4A = ((SeldeVo.MAT2xx.TIProc)_proc).Antennas[index].Name.Value;
									break;
							}
						}
						else
						{
							// First channel of the four-antenna split: antennas 0..3 go to buttons
							// 1A..4A, and indexes 4..7 match no case.
							switch (index)
							{
								case 0:
									if (_1AState != str)
									{
										_btn1A.State = str;
										_1AState = _btn1A.State;
									}
									if (_txtlb1A != ((SeldeVo.MAT2xx.TIProc)_proc).Antennas[index].Name.Value)
										_lb1A.Content = _txtlb1A = ((SeldeVo.MAT2xx.TIProc)_proc).Antennas[index].Name.Value;
									break;
								case 1:
									if (_2AState != str)
									{
										_btn2A.State = str;
										_2AState = _btn2A.State;
									}
									if (_txtlb2A != ((SeldeVo.MAT2xx.TIProc)_proc).Antennas[index].Name.Value)
										_lb2A.Content = _txtlb2A = ((SeldeVo.MAT2xx.TIProc)_proc).Antennas[index].Name.Value;
									break;
								case 2:
									if (_3AState != str)
									{
										_btn3A.State = str;
										_3AState = _btn3A.State;
									}
									if (_txtlb3A != ((SeldeVo.MAT2xx.TIProc)_proc).Antennas[index].Name.Value)
										_lb3A.Content = _txtlb3A = ((SeldeVo.MAT2xx.TIProc)_proc).Antennas[index].Name.Value;
									break;
								case 3:
									if (_4AState != str)
									{
										_btn4A.State = str;
										_4AState = _btn4A.State;
									}
									if (_txtlb4A != ((SeldeVo.MAT2xx.TIProc)_proc).Antennas[index].Name.Value)
										_lb4A.Content = _txtlb4A = ((SeldeVo.MAT2xx.TIProc)_proc).Antennas[index].Name.Value;
									break;
							}
						}
					}
				}

				// Picks up a layout change made on the device itself and lays the control out
				// again.
				if(PrecMatrixsel != ((SeldeVo.MAT2xx.TIProc)_proc).Matrix)
				{
					this.SetMatrixConfig(((SeldeVo.MAT2xx.TIProc)_proc).Matrix);
					PrecMatrixsel = ((SeldeVo.MAT2xx.TIProc)_proc).Matrix;
				}

				// The four-antenna layout uses its own LED and temperature controls (the 4_2
				// names) and barAfLeft. The other layouts use the plain controls and barAfRight,
				// matching what SetMatrixConfig makes visible.
				if (((SeldeVo.MAT2xx.TIProc)_proc).Matrix == TIProc.MatrixSel.Ch1_4_5_8_2)
				{
					if (((SeldeVo.MAT2xx.TIProc)_proc).Status.LedAc)
					{
						if (_42ACLedState != "green")
						{
							ACLed4_2.State = "green";
							_42ACLedState = "green";
						}
					}
					else if (_42ACLedState != "black")
					{
						ACLed4_2.State = "black";
						_42ACLedState = "black";
					}

					if (((SeldeVo.MAT2xx.TIProc)_proc).Status.LedDc)
					{
						if (_42DCLedState != "green")
						{
							DCLed4_2.State = "green";
							_42DCLedState = "green";
						}
					}
					else if (_42DCLedState != "black")
					{
						DCLed4_2.State = "black";
						_42DCLedState = "black";
					}

					// Only the first temperature value is shown.
					if (((SeldeVo.MAT2xx.TIProc)_proc).DeviceTemp.Values[0] != _42Temp)
					{
						_42Temp = ((SeldeVo.MAT2xx.TIProc)_proc).DeviceTemp.Values[0];
						_lTemp4_2.Content = _42Temp.ToString();
					}

					// Channel 0 shows RF1 A/B and channel 1 shows RF2 A/B, on the two halves of
					// the left bar.
					if (_IndexCh == 0)
					{
						_AfLeftBarPropertyProxy.LeftBarValue = ((SeldeVo.MAT2xx.TIProc)_proc).Status.RF1A;
						_AfLeftBarPropertyProxy.RightBarValue = ((SeldeVo.MAT2xx.TIProc)_proc).Status.RF1B;
					}
					else
					{
						_AfLeftBarPropertyProxy.LeftBarValue = ((SeldeVo.MAT2xx.TIProc)_proc).Status.RF2A;
						_AfLeftBarPropertyProxy.RightBarValue = ((SeldeVo.MAT2xx.TIProc)_proc).Status.RF2B;
					}

					// The side A overload LED is red while the value is at or above the bar's
					// Maximum of 10, and black otherwise; for example 10 gives red and 9 gives
					// black.
					if (_AfLeftBarPropertyProxy.LeftBarValue >= barAfLeft.Maximum)
					{
						if (_AFLedLeftAState != "red")
						{
							barAfLeftALed.State = "red";
							_AFLedLeftAState = "red";
						}
					}
					else if (_AFLedLeftAState != "black")
					{
						barAfLeftALed.State = "black";
						_AFLedLeftAState = "black";
					}

					// Same rule for side B of the left bar.
					if (_AfLeftBarPropertyProxy.RightBarValue >= barAfLeft.Maximum)
					{
						if (_AFLedLeftBState != "red")
						{
							barAfLeftBLed.State = "red";
							_AFLedLeftBState = "red";
						}
					}
					else if (_AFLedLeftBState != "black")
					{
						barAfLeftBLed.State = "black";
						_AFLedLeftBState = "black";
					}
				}
				else
				{
					if (((SeldeVo.MAT2xx.TIProc)_proc).Status.LedAc)
					{
						if (_ACLedState != "green")
						{
							ACLed.State = "green";
							_ACLedState = "green";
						}
					}
					else if (_ACLedState != "black")
					{
						ACLed.State = "black";
						_ACLedState = "black";
					}

					if (((SeldeVo.MAT2xx.TIProc)_proc).Status.LedDc)
					{
						if (_DCLedState != "green")
						{
							DCLed.State = "green";
							_DCLedState = "green";
						}
					}
					else if (_DCLedState != "black")
					{
						DCLed.State = "black";
						_DCLedState = "black";
					}

					if (((SeldeVo.MAT2xx.TIProc)_proc).DeviceTemp.Values[0] != _Temp)
					{
						_Temp = ((SeldeVo.MAT2xx.TIProc)_proc).DeviceTemp.Values[0];
						_lTemp.Content = _Temp.ToString();
					}

					// The combined view has one bar for both RF paths, so each side shows the
					// larger of the two. For example, RF1A -20 and RF2A -5 show -5.
					_AfRightBarPropertyProxy.LeftBarValue = Math.Max(((SeldeVo.MAT2xx.TIProc)_proc).Status.RF1A, ((SeldeVo.MAT2xx.TIProc)_proc).Status.RF2A);
					_AfRightBarPropertyProxy.RightBarValue = Math.Max(((SeldeVo.MAT2xx.TIProc)_proc).Status.RF1B, ((SeldeVo.MAT2xx.TIProc)_proc).Status.RF2B);

					// Overload LEDs for the combined bar follow the same at-or-above-Maximum rule.
					if (_AfRightBarPropertyProxy.LeftBarValue >= barAfRight.Maximum)
					{
						if (_AFLedRightAState != "red")
						{
							barAfRightALed.State = "red";
							_AFLedRightAState = "red";
						}
					}
					else if (_AFLedRightAState != "black")
					{
						barAfRightALed.State = "black";
						_AFLedRightAState = "black";
					}

					if (_AfRightBarPropertyProxy.RightBarValue >= barAfRight.Maximum)
					{
						if (_AFLedRightBState != "red")
						{
							barAfRightBLed.State = "red";
							_AFLedRightBState = "red";
						}
					}
					else if (_AFLedRightBState != "black")
					{
						barAfRightBLed.State = "black";
						_AFLedRightBState = "black";
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteStringToLog(ex, "StatusRefresh");
			}
		}

		/// <summary>
		/// Processor change handler. When raised off the UI thread it calls itself again through
		/// Dispatcher.Invoke, so the raising thread waits until the UI has been updated.
		/// </summary>
		public void OnDataChanged(object sender, Norberio.Protocol.Msg.DataChangedEventArgs e)
		{
			if (!this.Dispatcher.CheckAccess())
			{
				this.Dispatcher.Invoke(() =>
				{
					this.OnDataChanged(sender, e);
				});
				return;
			}

			try
			{
				switch ((Norberio.Protocol.NETv2Msg.Cmd)e.Command)
				{
					// A NAME change sets the title directly. StatusRefresh also tracks the name
					// and rewrites the title from Name.Value whenever that differs from its cache.
					case Norberio.Protocol.NETv2Msg.Cmd.NAME:
						m_lTitle.Text = _proc.Name.ToString();
						break;
					case Norberio.Protocol.NETv2Msg.Cmd.ANTENNA:
						// Only the ANTENNA_MATRIX subcommand changes the layout; other antenna
						// subcommands are ignored here.
						if (e.SubCommand == (int)Norberio.Protocol.NETv2Msg.SubCmd.ANTENNA_MATRIX && _proc != null)
							this.SetMatrixConfig(_proc.Matrix);
						break;
				}
			}
			catch (Exception ex)
			{
				Log.WriteStringToLog(ex, "OnDataChanged");
			}


		}

		/// <summary>
		/// Per-antenna handler added in AttachEvents. Unlike the other handlers it marshals with
		/// BeginInvoke, so the raising thread does not wait for the UI thread.
		/// </summary>
		private void On_ChannelDataChanged(object sender, Norberio.Protocol.Msg.DataChangedEventArgs e)
		{
			if (!this.Dispatcher.CheckAccess())
			{
				this.Dispatcher.BeginInvoke(new Action(() =>
				{
					this.On_ChannelDataChanged(sender, e);
				}));
				return;
			}


			var antenna = (Antenna)sender;
			var cmdId = e.Command;
		}

		//NOME DISPOSITIVO
		public void SetName(string sName)
		{
			m_lTitle.Text = sName;
		}

		/// <summary>
		/// Shows a modal warning for a device error reply. When ParseError is NONE the reply parsed
		/// and its response code is described; otherwise the parse failure is described. Calls from
		/// other threads are marshalled synchronously to the UI thread.
		/// </summary>
		public void On_ErrorResponse(object sender, Norberio.Protocol.Msg.ErrorMsgEventArgs e)
		{
			if (!this.Dispatcher.CheckAccess())
			{
				this.Dispatcher.Invoke(() =>
				{
					this.On_ErrorResponse(sender, e);
				});
				return;
			}

			string mess;
			if (e.ParseError == Norberio.Protocol.Msg.ParseError.NONE)
			{
				mess = NetMsg.GetResponseDescr(e.Code);
			}
			else
			{
				mess = Norberio.Protocol.Msg.GetParseErrorDescr(e.ParseError);
			}

			MessageBox.Show(mess, "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
		}

		/// <summary>
		/// On load the control marks itself monitored, hands the device to both remote buttons and
		/// subscribes to device events. AttachEvents also runs Initialize when it is already
		/// attached.
		/// </summary>
		private void Child_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				_monitored = true;

				if (_device != null)
				{
					this.btnRemote.RemotableDevice = this.btnRemote_4x2.RemotableDevice = _device;
				}


				AttachEvents();
			}
			catch (Exception ex)
			{
				Log.WriteStringToLog(ex, "Child_Loaded");
				MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		/// <summary>
		/// If the control still has a visual parent after unloading, the monitored flag stays true.
		/// Handlers are detached in both cases and are added again on the next Loaded.
		/// </summary>
		private void Child_Unloaded(object sender, RoutedEventArgs e)
		{
			if (VisualTreeHelper.GetParent(this) == null)
				_monitored = false;
			else
				_monitored = true;

			DetachEvents();
		}


		/// <summary>
		/// Reapplies the layout and button enablement from the current processor state; errors are
		/// shown to the user as well as logged.
		/// </summary>
		private void Initialize()
		{
			try
			{
				DeviceName = "MAT288 Ch";
				SetMatrixConfig(_proc.Matrix);
				this.UpdateSlaveControlMode();
			}
			catch (Exception ex)
			{
				Log.WriteStringToLog(ex, "Initialize");
				MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		/// <summary>
		/// The _Attached guard stops a second Loaded from adding duplicate handlers, which would
		/// otherwise run each update twice. Both branches call Initialize, so a reload still
		/// refreshes the layout.
		/// </summary>
		public void AttachEvents()
		{
			
			if (_device != null && _Attached == false)
			{
				_device.PropertyChanged += OnDevice_PropertyChanged;
				_proc.DataChanged += OnDataChanged;

				// Null antenna slots are skipped; DetachEvents walks the same list to remove the
				// handlers.
				for (int i = 0; i < ((SeldeVo.MAT2xx.TIProc)_proc).Antennas.Count; i++)
				{
					if (((SeldeVo.MAT2xx.TIProc)_proc).Antennas[i] != null)
						((SeldeVo.MAT2xx.TIProc)_proc).Antennas[i].DataChanged += On_ChannelDataChanged;
				}

				Initialize();
				_Attached = true;
			}
			else
			{
				Initialize();
			}
		}

		/// <summary>
		/// Mirror of AttachEvents. It acts only while attached, so repeated calls from Unloaded,
		/// Init and Dispose do nothing after the first.
		/// </summary>
		public void DetachEvents()
		{
			if (_device != null && _Attached == true)
			{
				_device.PropertyChanged -= OnDevice_PropertyChanged;
				_proc.DataChanged -= OnDataChanged;

				for (int i = 0; i < ((SeldeVo.MAT2xx.TIProc)_proc).Antennas.Count; i++)
				{
					if (((SeldeVo.MAT2xx.TIProc)_proc).Antennas[i] != null)
						((SeldeVo.MAT2xx.TIProc)_proc).Antennas[i].DataChanged -= On_ChannelDataChanged;
				}

				_Attached = false;
			}
		}

		private void m_vBar_Loaded(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Normal hides the alarm button and Alarm shows it red. Warning shows it yellow only when
		/// it is collapsed or ovr is true, so a red alarm that is showing is not turned yellow by a
		/// later warning.
		/// </summary>
		public void SetViewStatus(ViewStatus Status, bool ovr = false)
		{
			try
			{
				switch (Status)
				{
					case ViewStatus.Normal:
						_btnAlarm.Visibility = Visibility.Collapsed;
						break;
					case ViewStatus.Warning:
						if (_btnAlarm.Visibility == Visibility.Collapsed || ovr)
						{
							_btnAlarm.Visibility = Visibility.Visible;
							_btnAlarm.Background = Brushes.Yellow;
						}
						break;
					case ViewStatus.Alarm:
						_btnAlarm.Visibility = Visibility.Visible;
						_btnAlarm.Background = Brushes.Red;
						break;
				}
			}
			catch (Exception ex)
			{
				Log.WriteStringToLog(ex, "SetViewStatus");
			}
		}

		/// <summary>
		/// Shows the modified marker as image A in the four-antenna layout and as image B in the
		/// others; false hides both.
		/// </summary>
		public void SetModifyStatus(bool Show)
		{
			try
			{
				if (Show)
				{
					if (this.Config == TIProc.MatrixSel.Ch1_4_5_8_2)
					{
						_modImgB.Visibility = Visibility.Hidden;
						_modImgA.Visibility = Visibility.Visible;
					}
					else
					{
						_modImgB.Visibility = Visibility.Visible;
						_modImgA.Visibility = Visibility.Hidden;
					}
				}

				else
				{
					_modImgB.Visibility = Visibility.Hidden;
					_modImgA.Visibility = Visibility.Hidden;
				}

			}
			catch (Exception ex)
			{
				Log.WriteStringToLog(ex, "SetModifyStatus");
			}
		}

		/// <summary>
		/// Only SlaveControlMode changes are handled; other property names are ignored.
		/// </summary>
		private void OnDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!this.Dispatcher.CheckAccess())
			{
				this.Dispatcher.Invoke(() =>
				{
					this.OnDevice_PropertyChanged(sender, e);
				});
				return;
			}

			if (e.PropertyName == "SlaveControlMode")
			{
				this.UpdateSlaveControlMode();
			}
		}

		/// <summary>
		/// Monitoring mode disables the eight antenna buttons, so they take no double-clicks; any
		/// other mode enables them.
		/// </summary>
		private void UpdateSlaveControlMode()
		{
			bool IsEnabled;

			if (((SeldeVo.MAT2xx.MAT2xx)_device).SlaveControlMode == SlaveControlMode.Monitoring)
				IsEnabled = false;
			else
				IsEnabled = true;

			// Set state for all buttons using code (instead of data binding) since they're a custom class
			foreach (var button in this._buttons)
			{
				button.IsEnabled = IsEnabled;
			}
		}

		/// <summary>
		/// The menu item's Tag is a number string. Checking the item grows the control by that
		/// amount and unchecking shrinks it by the same amount; for example, Tag "48" on a 191-high
		/// control gives 239. A non-numeric Tag throws and is logged before ResizeEvent is raised.
		/// </summary>
		private void ForceResize_Click(Object sender, RoutedEventArgs e)
		{
			try
			{
				MenuItem mi = (MenuItem)sender;

				if (mi.IsChecked)
				{
					this.Height = this.ActualHeight + Double.Parse((string)mi.Tag);
				}
				else
					this.Height = this.ActualHeight - Double.Parse((string)mi.Tag);

				if (ResizeEvent != null)
					ResizeEvent(this, EventArgs.Empty);
			}
			catch (Exception ex)
			{
				Log.WriteStringToLog(ex, "ForceResize_Click");
			}
		}

		public void SetSelected(bool Selected)
		{
		}

		/// <summary>
		/// Double-click toggles the panel lock by sending the inverse of the processor's
		/// IsPanelLocked.
		/// </summary>
		private void Button_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (_device != null)
				_proc.SendCmd_WriteRemoteLock(!_proc.IsPanelLocked);
		}

		/// <summary>
		/// Removes any Content bindings on the eight name labels, so the labels are driven only by
		/// the direct Content writes in StatusRefresh. Runs only when a device interface was
		/// supplied.
		/// </summary>
		public void ClearNameBindings()
		{
			try
			{
				if (_DeviceInterface != null)
				{
					foreach (var label in new[] { _lb1A, _lb2A, _lb3A, _lb4A, _lb1B, _lb2B, _lb3B, _lb4B })
						BindingOperations.ClearBinding(label, ContentControl.ContentProperty);
				}
			}
			catch (Exception ex)
			{
				Log.WriteStringToLog(ex, "ClearNameBindings");
			}
		}

		/// <summary>
		/// Applies a matrix layout to visibility, button numbering and the remote buttons.
		/// Ch1_3_5_7 and Ch1_4_5_8_1 show all eight antennas and the combined right bar;
		/// Ch1_4_5_8_2 shows four antennas per channel with the left bar. Other values, such as
		/// Unknown, change only Config, the bindings, the modified marker and the size.
		/// </summary>
		protected void SetMatrixConfig(TIProc.MatrixSel config)
		{
			this.Config = config;
			ClearNameBindings();

			switch (config)
			{
				case TIProc.MatrixSel.Ch1_3_5_7:
				case TIProc.MatrixSel.Ch1_4_5_8_1:
					//Un unico controllo con tutte le 8 antenne
					_lb1B.Visibility = _lb2B.Visibility = _lb3B.Visibility = _lb4B.Visibility = Visibility.Visible;
					_btn1B.Visibility = _btn2B.Visibility = _btn3B.Visibility = _btn4B.Visibility = Visibility.Visible;

					barAfLeftALed.Visibility = barAfLeftBLed.Visibility = Visibility.Hidden;
					barAfRightALed.Visibility = barAfRightBLed.Visibility = Visibility.Visible;
					barAfLeftLed.Visibility = barAfRightLed.Visibility = Visibility.Hidden;

					barAfRight.IsMono = false;
					barAfLeft.Visibility = Visibility.Collapsed;
					barAfRight.Visibility = Visibility.Visible;

					_lTemp.Visibility = Visibility.Visible;
					_lTemp4_2.Visibility = Visibility.Hidden;
					ACLed.Visibility = DCLed.Visibility = Visibility.Visible;
					ACLed4_2.Visibility = DCLed4_2.Visibility = Visibility.Hidden;

					// Content is the 1-based number shown on the button; Tag is the 0-based
					// antenna index that Antenna_MouseDoubleClick parses.
					for (int i = 0; i < _buttons.Length; i++)
					{
						_buttons[i].Content = (i + 1).ToString();
						_buttons[i].Tag = i.ToString();
					}

					// Only one remote button is used per layout: the single one here and the 4x2
					// one in the split layout. UpdateRemoteButtonVisibility still hides it when
					// the device allows no remote control.
					btnRemote_4x2.ForceHidden = true;
					btnRemote.ForceHidden = false;
					UpdateRemoteButtonVisibility(btnRemote_4x2, Visibility.Hidden);
					UpdateRemoteButtonVisibility(btnRemote, Visibility.Visible);
					break;

				case TIProc.MatrixSel.Ch1_4_5_8_2:
					//Due controlli da 4 antenne ciascuno
					_lb1B.Visibility = _lb2B.Visibility = _lb3B.Visibility = _lb4B.Visibility = Visibility.Hidden;
					_btn1B.Visibility = _btn2B.Visibility = _btn3B.Visibility = _btn4B.Visibility = Visibility.Hidden;

					barAfLeftALed.Visibility = barAfLeftBLed.Visibility = Visibility.Visible;
					barAfRightALed.Visibility = barAfRightBLed.Visibility = Visibility.Hidden;
					barAfLeftLed.Visibility = barAfRightLed.Visibility = Visibility.Hidden;

					barAfLeft.IsMono = false;
					barAfLeft.Visibility = Visibility.Visible;
					barAfRight.Visibility = Visibility.Collapsed;

					_lTemp.Visibility = Visibility.Hidden;
					_lTemp4_2.Visibility = Visibility.Visible;
					ACLed.Visibility = DCLed.Visibility = Visibility.Hidden;
					ACLed4_2.Visibility = DCLed4_2.Visibility = Visibility.Visible;

					// half is 4, and channel 1 is offset by 4, so its buttons read 5..8 with Tags
					// 4..7. This matches the antennas StatusRefresh shows on the A row. The hidden
					// B-row buttons keep their earlier numbering.
					int half = _buttons.Length / 2;
					int offset = (_IndexCh == 1) ? half : 0;
					for (int i = 0; i < half; i++)
					{
						_buttons[i].Content = (i + offset + 1).ToString();
						_buttons[i].Tag = (i + offset).ToString();
					}

					btnRemote_4x2.ForceHidden = false;
					btnRemote.ForceHidden = true;
					UpdateRemoteButtonVisibility(btnRemote_4x2, Visibility.Visible);
					UpdateRemoteButtonVisibility(btnRemote, Visibility.Collapsed);
					break;
			}

			// Reapplies the modified marker so it moves to the image that fits the new layout,
			// keeping it shown or hidden as before.
			SetModifyStatus(_modImgB.Visibility == Visibility.Visible || _modImgA.Visibility == Visibility.Visible);
			// Resizes for the new layout, since DefaultWidth depends on Config, and loads the
			// matching background without rescaling the children.
			SetStepSize(false);
		}

		/// <summary>
		/// Resizes RootGrid, the full-width header elements, the background and the control itself
		/// to newWidth by newHeight. When recalcChild is set, each Canvas child has its position
		/// and size multiplied by the width and height ratios; for example, going from 236 to 296
		/// wide gives about 1.254. A RootGrid width of zero makes the method return without
		/// changing anything.
		/// </summary>
		private void RecalcCanvas(double newWidth, double newHeight, bool recalcChild)
		{
			try
			{
				if (RootGrid.Width == 0)
					return;

				if (RootGrid.Width != 0)
				{
					double width = RootGrid.Width;
					// For example, a 236 grid width becomes 118, which doubles the width ratio for
					// the second channel.
					if (_IndexCh == 1 && width > 200)   //se sto calcolando la seconda parte mi serve la larghezza per i calcoli futuri
						width /= 2;
					double wMultiplier = newWidth / width;
					double hMultiplier = newHeight / RootGrid.Height;

					RootGrid.Width = newWidth;
					RootGrid.Height = newHeight;

					_rectClicked.Height = RootGrid.Height;
					_rectClicked.Width = RootGrid.Width;

					m_lTitle.Width = RootGrid.Width;
					_dragtext.Width = RootGrid.Width;
					_lIDDev.Width = RootGrid.Width - 4;
					_btnAlarm.Width = RootGrid.Width;

					if (recalcChild)
					{
						if (wMultiplier != 1 || hMultiplier != 1)
						{
							FrameworkElement fe = null;
							for (int i = 0; i < RootGrid.Children.Count; i++)
							{
								fe = (FrameworkElement)RootGrid.Children[i];
								double x = Canvas.GetLeft(fe);
								double y = Canvas.GetTop(fe);

								// NaN means the attached position was never set, so that
								// coordinate is left alone.
								if (!Double.IsNaN(x)) Canvas.SetLeft(fe, x * wMultiplier);
								if (!Double.IsNaN(y)) Canvas.SetTop(fe, y * hMultiplier);

								if (!Double.IsNaN(fe.ActualWidth)) fe.Width *= wMultiplier;
								if (!Double.IsNaN(fe.ActualHeight)) fe.Height *= hMultiplier;
							}
						}
					}
				}

				bkgImg.Width = newWidth;
				bkgImg.Height = newHeight;

				this.Width = newWidth;
				this.Height = newHeight;
			}
			catch (Exception ex)
			{
				Log.WriteStringToLog(ex, "RecalcCanvas");
			}
		}

		/// <summary>
		/// Draws or hides the 2-unit selection border. It then writes the flag through
		/// TypeDescriptor to the device interface's Ch1_Clicked or Ch2_Clicked property, chosen by
		/// _IndexCh 0 or 1. If the interface has no such property the lookup yields null and
		/// nothing is written.
		/// </summary>
		private void ShowClickedRect()
		{
			if (!this.Dispatcher.CheckAccess())
			{
				this.Dispatcher.Invoke(() =>
				{
					this.ShowClickedRect();
				});
				return;
			}

			try
			{
				_rectClicked.StrokeThickness = _clicked ? 2 : 0;

				if (_DeviceInterface != null)
				{
					var prop = TypeDescriptor.GetProperties(_DeviceInterface)?[string.Format("Ch{0}_Clicked", (_IndexCh + 1).ToString())];
					prop?.SetValue(_DeviceInterface, _clicked);
				}
			}
			catch (Exception ex)
			{
				Log.WriteStringToLog(ex, "ShowClickedRect");
			}
		}

		/// <summary>
		/// Computes the target size from StepSize, sets fonts and background for step 5, step 6 or
		/// the base case, then passes the size to RecalcCanvas. For an eight-antenna layout (236 by
		/// 191): hStep = (int)(251/30)/4 = 2 and vStep = (int)(215/48)/4 = 1, so step 5 gives 296
		/// by 239 and step 6 gives 356 by 287. For the four-antenna half (118), hStep =
		/// (int)(133/30)/4 = 1, giving widths of 148 and 178.
		/// </summary>
		private void SetStepSize(bool RecalcChild = true)
		{
			try
			{
				int hStep = (int)((DefaultWidth + 15) / 30);//DefaultWidth+15: Il valore di default lo ottengo a trovandolo fra i valori interi di DefaultWidth/30; il 30 viene preso dalla griglia
				int vStep = (int)((DefaultHeight + 24) / 48);//DefaultHeight+24: Il valore di default lo ottengo a trovandolo fra i valori interi di DefaultHeight/48; il 48 viene preso dalla griglia
				hStep /= 4;//visto che il 4 č il valore di default che uso per il valore dello Step devo dividere per 4
				vStep /= 4;//visto che il 4 č il valore di default che uso per il valore dello Step devo dividere per 4

				double width = DefaultWidth + (StepSize - 4) * hStep * 30;	//Il 30 č la dimensione orizzontale della griglia
				double height = DefaultHeight + (StepSize - 4) * vStep * 48;//Il 48 č la dimensione verticale della griglia

				// Background resources are chosen by both step and layout. If Config is none of
				// the three named layouts, the background is left unchanged.
				switch (StepSize)
				{
					case 5:
						m_lTitle.FontSize = 14;
						_lb1A.FontSize = 12;
						_lb2A.FontSize = 12;
						_lb3A.FontSize = 12;
						_lb4A.FontSize = 12;

						_btn1A.FontSize = 14;
						_btn2A.FontSize = 14;
						_btn3A.FontSize = 14;
						_btn4A.FontSize = 14;

						_lb1B.FontSize = 12;
						_lb2B.FontSize = 12;
						_lb3B.FontSize = 12;
						_lb4B.FontSize = 12;

						_btn1B.FontSize = 14;
						_btn2B.FontSize = 14;
						_btn3B.FontSize = 14;
						_btn4B.FontSize = 14;

						_lTemp.FontSize = 8;
						_lTemp4_2.FontSize = 8;

						_lIDDev.FontSize = 11;
						_btnAlarm.FontSize = 11;

						if (Config == TIProc.MatrixSel.Ch1_4_5_8_1)
							bkgImg.Source = (ImageSource)this.Resources["bckStep1"];
						else if (Config == TIProc.MatrixSel.Ch1_3_5_7)
							bkgImg.Source = (ImageSource)this.Resources["bckStep18_1"];
						else if (Config == TIProc.MatrixSel.Ch1_4_5_8_2)
							bkgImg.Source = (ImageSource)this.Resources["bckStep12_4"];
						break;
					case 6:
						m_lTitle.FontSize = 16;
						_lb1A.FontSize = 14;
						_lb2A.FontSize = 14;
						_lb3A.FontSize = 14;
						_lb4A.FontSize = 14;

						_btn1A.FontSize = 16;
						_btn2A.FontSize = 16;
						_btn3A.FontSize = 16;
						_btn4A.FontSize = 16;

						_lb1B.FontSize = 14;
						_lb2B.FontSize = 14;
						_lb3B.FontSize = 14;
						_lb4B.FontSize = 14;

						_btn1B.FontSize = 16;
						_btn2B.FontSize = 16;
						_btn3B.FontSize = 16;
						_btn4B.FontSize = 16;

						_lTemp.FontSize = 9;
						_lTemp4_2.FontSize = 9;

						_lIDDev.FontSize = 13;
						_btnAlarm.FontSize = 13;

						if (Config == TIProc.MatrixSel.Ch1_4_5_8_1)
							bkgImg.Source = (ImageSource)this.Resources["bckStep2"];
						else if (Config == TIProc.MatrixSel.Ch1_3_5_7)
							bkgImg.Source = (ImageSource)this.Resources["bckStep28_1"];
						else if (Config == TIProc.MatrixSel.Ch1_4_5_8_2)
							bkgImg.Source = (ImageSource)this.Resources["bckStep22_4"];
						break;
					// Step 4, and any value other than 5 or 6, uses the smallest fonts.
					default:
						m_lTitle.FontSize = 12;
						_lb1A.FontSize = 10;
						_lb2A.FontSize = 10;
						_lb3A.FontSize = 10;
						_lb4A.FontSize = 10;

						_btn1A.FontSize = 12;
						_btn2A.FontSize = 12;
						_btn3A.FontSize = 12;
						_btn4A.FontSize = 12;

						_lb1B.FontSize = 10;
						_lb2B.FontSize = 10;
						_lb3B.FontSize = 10;
						_lb4B.FontSize = 10;

						_btn1B.FontSize = 12;
						_btn2B.FontSize = 12;
						_btn3B.FontSize = 12;
						_btn4B.FontSize = 12;

						_lTemp.FontSize = 7;
						_lTemp4_2.FontSize = 7;

						_lIDDev.FontSize = 9;
						_btnAlarm.FontSize = 9;
						
						if (Config == TIProc.MatrixSel.Ch1_4_5_8_1)
							bkgImg.Source = (ImageSource)this.Resources["bckDef"];
						else if (Config == TIProc.MatrixSel.Ch1_3_5_7)
							bkgImg.Source = (ImageSource)this.Resources["bckDef8_1"];
						else if (Config == TIProc.MatrixSel.Ch1_4_5_8_2)
							bkgImg.Source = (ImageSource)this.Resources["bckDef2_4"];
							break;
				}

				RecalcCanvas(width, height, RecalcChild);
			}
			catch (Exception ex)
			{
				Log.WriteStringToLog(ex, "SetStepSize");
			}
		}

		//SizeProposed Č una funzione che viene chiamata prima di rendere effettivamente applicare il cambio di dimensioni alla finestra; fornisce le dimensioni nuove; quello che questa funzione fa č modificare le dimnesioni nuove, se lo ritiene opportuno. Ricordo comunque che lo stepsize mi indica in modo univoco
		//le varie possibilitŕ di resizing a disposizione; imponendo una dimensione che non sia proprio quella standard vado fuori passo e non funziona piů niente.
		//Un'ultima osservazione: ovviamente non potrň fare un resizing che sia maggiore della dimensione massima consentita dal pannello (onestamente non so cosa faccia..)
		public bool SizeProposed(double newwidth,double newheight)
		{
			// Snaps a proposed host size to step 4, 5 or 6. It returns true only when it changed
			// StepSize, and that change resizes the control. A proposal is ignored unless both
			// width and height differ from the previous one. Growth means either dimension is
			// above the current actual size. Growth thresholds fall from 1.5 times the default
			// size to 1.25 times and then 1 times; shrink thresholds rise from 1 times to 1.25 and
			// 1.5 times. Both dimensions must pass a threshold.
			double controlWidth = ActualWidth;
			double controlHeight = ActualHeight;
			// These locals shadow the properties; this.DefaultWidth still reads the property.
			double DefaultWidth = this.DefaultWidth * 1.5;
			double DefaultHeight = this.DefaultHeight * 1.5;
			if (newwidth != _precProposedWidth && newheight != _precProposedHeight)
			{
				//Controllo se la dimensione deve aumentare

				bool bIncrease = false;


				_precProposedWidth = newwidth;
				_precProposedHeight = newheight;

				// Growth example for an eight-antenna layout at 236 by 191: 300 by 245 is not
				// above 354 by 286.5, but it is above 295 by 238.75, so StepSize becomes 5.
				if (newwidth > controlWidth || newheight > controlHeight)
					bIncrease = true;

				if (!bIncrease)
				{
					// This reads the property, not the raw field. In the 8×1 layouts the
					// shrink-to-step-4 width threshold there is 236.
					DefaultWidth = this.DefaultWidth;						//La dimensione di default per lo step 1
					DefaultHeight = _DefaultHeight;

					// Shrink example from step 6: 280 by 230 is not below 236 by 191, but it is
					// below 295 by 238.75, so StepSize becomes 5.
					if (newwidth < DefaultWidth && newheight < DefaultHeight)
					{
						if (StepSize != 4)
						{
							Trace.WriteLine(bIncrease + " " + StepSize + " " + newwidth + " " + newheight);

							this.StepSize = 4;
							return true;
						}
					}
					else
					{
						DefaultWidth = this.DefaultWidth * 1.25;						//La dimensione di default per lo step 2
						DefaultHeight = this.DefaultHeight * 1.25;

						if (newwidth < DefaultWidth && newheight < DefaultHeight)
						{
							if (StepSize != 5)
							{
								this.StepSize = 5;
								Trace.WriteLine(bIncrease + " " + StepSize + " " + newwidth + " " + newheight);

								return true;
							}
						}
						else
						{
							DefaultWidth = this.DefaultWidth * 1.5;							//La dimensione di default per lo step 3
							DefaultHeight = this.DefaultHeight * 1.5;
							// Because the StepSize != 6 test is folded into this condition, a
							// proposal at step 6 that fits under 1.5 times changes nothing and
							// returns false.
							if (newwidth < DefaultWidth && newheight < DefaultHeight && StepSize != 6)
							{
								this.StepSize = 6;
								Trace.WriteLine(bIncrease + " " + StepSize + " " + newwidth + " " + newheight);

								return true;
							}
						}
					}
				}
				else
				{
					if (newwidth > DefaultWidth && newheight > DefaultHeight)
					{
						if (StepSize != 6)
						{
							Trace.WriteLine(bIncrease + " " + StepSize + " " + newwidth + " " + newheight);
							this.StepSize = 6;
							return true;
						}
					}
					else
					{
						DefaultWidth = this.DefaultWidth * 1.25;
						DefaultHeight = this.DefaultHeight * 1.25;

						if (newwidth > DefaultWidth && newheight > DefaultHeight)
						{
							if (StepSize != 5)
							{
								Trace.WriteLine(bIncrease + " " + StepSize + " " + newwidth + " " + newheight);
								this.StepSize = 5;
								return true;
							}
						}
						else
						{
							DefaultWidth = this.DefaultWidth;
							DefaultHeight = this.DefaultHeight;
							if (newwidth > DefaultWidth && newheight > DefaultHeight && StepSize != 4)
							{
								Trace.WriteLine(bIncrease + " " + StepSize + " " + newwidth + " " + newheight);
								this.StepSize = 4;
								return true;
							}
						}
					}
				}

			}
			// Also reached when the chosen step equals the current one or the proposal repeats a
			// dimension.
			return false;
		}

		/// <summary>
		/// Tag holds the 0-based antenna index set in SetMatrixConfig. Indexes past the antenna
		/// list are ignored; otherwise the antenna is switched to the opposite of its IsOn state.
		/// Errors are logged and shown in full to the user.
		/// </summary>
		private void Antenna_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			try
			{
				var antIndex = int.Parse((string)((NewButton)sender).Tag);
				if (antIndex >= ((SeldeVo.MAT2xx.TIProc)_proc).Antennas.Count)
					return;
				((SeldeVo.MAT2xx.TIProc)_proc).Antennas[antIndex].SendCmd_WriteAntennaOn(!((SeldeVo.MAT2xx.TIProc)_proc).Antennas[antIndex].IsOn);

			}
			catch (Exception ex)
			{
				Log.WriteStringToLog(ex, "Antenna_MouseDoubleClick");
				MessageBox.Show(ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Clears the Alarm flag on the owning list control. The cast requires _DeviceInterface to
		/// be a MAT288_ConnListCtrl; otherwise the exception is logged.
		/// </summary>
		private void BtnAlarm_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (_DeviceInterface != null)
					((MAT288_ConnListCtrl)_DeviceInterface).Alarm = false;
			}
			catch (Exception ex)
			{
				Log.WriteStringToLog(ex, "BtnAlarm_Click");
			}
		}



		/// <summary>
		/// The right-click menu comes from the owning list control and opens anchored to this
		/// channel control.
		/// </summary>
		private void RootGrid_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (_DeviceInterface != null)
				{
					var contextMenu = ((MAT288_ConnListCtrl)_DeviceInterface).GetContextMenu();
					contextMenu.PlacementTarget = this;
					contextMenu.IsOpen = true;
				}
			}
			catch (Exception ex)
			{
				Log.WriteStringToLog(ex, "RootGrid_PreviewMouseRightButtonUp");
			}
		}

		/// <summary>
		/// If the device allows neither master nor slave control, the button is hidden whatever
		/// visibility was requested; otherwise the requested visibility applies. _device must
		/// implement IRemotableDevice.
		/// </summary>
		private void UpdateRemoteButtonVisibility(Button button, Visibility visibility)
		{
			IRemotableDevice remote = this._device as IRemotableDevice;
			if (remote.MasterControlMode == MasterControlAllowedMode.None && remote.SlaveControlMode == SlaveControlMode.None)
				button.Visibility = Visibility.Hidden;
			else
				button.Visibility = visibility;
		}


		public SeldeVo.WDevice Device { get { return _device; } }
		/// <summary>
		/// Always null for this control.
		/// </summary>
		public SeldeVo.Channel Channel { get { return null; } }
		/// <summary>
		/// Null when the device interface does not implement IDeviceControl.
		/// </summary>
		public IDeviceControl DeviceController { get { return _DeviceInterface as Wpf_SelvaVio.Devices.IDeviceControl; } }

		public int Index { get; private set; }

		#region IDisposable Support
		private bool disposedValue = false; // Per rilevare chiamate ridondanti

		/// <summary>
		/// Managed cleanup only detaches the event handlers, so the device's events no longer hold
		/// this control. The flag turns later calls into no-ops.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					DetachEvents();
				}
				disposedValue = true;
			}
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion

	}
}
