/*
 * Pairs a check box (chkSelect) with an Xceed color picker (cpColor) so a user can switch a curve
 * on or off and choose its color. The Selected and SelectedColor dependency properties hold that
 * state. Their change callbacks push each new value into the matching child control. The child
 * controls' own events write the user's choice back into the property and then raise
 * SelectionChanged or ColorChanged. Index and ConfigParam are plain values that callers set and
 * read to tell the controls apart.
 */
namespace Wpf_SelvaVio.WalkTest
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;

	public partial class CurveSelector : UserControl
	{
		public event EventHandler SelectionChanged;
		public event EventHandler ColorChanged;

		/// <summary>
		/// Defaults to true. WPF runs OnCheckChanged only when the value actually changes, so this
		/// default alone is never pushed into the check box.
		/// </summary>
		public static readonly DependencyProperty SelectedPropetry = DependencyProperty.Register(nameof(Selected), typeof(bool?), typeof(CurveSelector), new FrameworkPropertyMetadata(true, OnCheckChanged));
		/// <summary>
		/// Defaults to Blue, the same color the constructor gives the picker, so the property and
		/// the picker agree before any change.
		/// </summary>
		public static readonly DependencyProperty SelectedColorPropetry = DependencyProperty.Register(nameof(SelectedColor), typeof(System.Windows.Media.Color), typeof(CurveSelector), new FrameworkPropertyMetadata(Colors.Blue, OnColorChanged));

		public int Index { get; set; }
		public ConfigParamType ConfigParam { get; set; }

		public CurveSelector()
		{
			this.InitializeComponent();
			// Palette mode, together with the hidden standard colors and advanced button set
			// below, limits the choice to the twenty colors added next. The Clear call removes the
			// picker's default list first.
			this.cpColor.ColorMode = Xceed.Wpf.Toolkit.ColorMode.ColorPalette;

			this.cpColor.Foreground = new SolidColorBrush(Colors.Blue);
			this.cpColor.Background = new SolidColorBrush(Colors.Transparent);

			this.cpColor.AvailableColors.Clear();
			this.cpColor.AvailableColors.Add(new Xceed.Wpf.Toolkit.ColorItem(Colors.White, "White"));
			this.cpColor.AvailableColors.Add(new Xceed.Wpf.Toolkit.ColorItem(Colors.LightCoral, "LightCoral"));
			this.cpColor.AvailableColors.Add(new Xceed.Wpf.Toolkit.ColorItem(Colors.Red, "Red"));
			this.cpColor.AvailableColors.Add(new Xceed.Wpf.Toolkit.ColorItem(Colors.Blue, "Blue"));
			this.cpColor.AvailableColors.Add(new Xceed.Wpf.Toolkit.ColorItem(Colors.Yellow, "Yellow"));
			this.cpColor.AvailableColors.Add(new Xceed.Wpf.Toolkit.ColorItem(Colors.Orange, "Orange"));
			this.cpColor.AvailableColors.Add(new Xceed.Wpf.Toolkit.ColorItem(Colors.Green, "Green"));
			this.cpColor.AvailableColors.Add(new Xceed.Wpf.Toolkit.ColorItem(Colors.Purple, "Purple"));
			this.cpColor.AvailableColors.Add(new Xceed.Wpf.Toolkit.ColorItem(Colors.Cyan, "Cyan"));
			this.cpColor.AvailableColors.Add(new Xceed.Wpf.Toolkit.ColorItem(Colors.Gray, "Gray"));
			this.cpColor.AvailableColors.Add(new Xceed.Wpf.Toolkit.ColorItem(Colors.LightSkyBlue, "LightSkyBlue"));
			this.cpColor.AvailableColors.Add(new Xceed.Wpf.Toolkit.ColorItem(Colors.DeepPink, "DeepPink"));
			this.cpColor.AvailableColors.Add(new Xceed.Wpf.Toolkit.ColorItem(Colors.LightGreen, "LightGreen"));
			this.cpColor.AvailableColors.Add(new Xceed.Wpf.Toolkit.ColorItem(Colors.OrangeRed, "OrangeRed"));
			this.cpColor.AvailableColors.Add(new Xceed.Wpf.Toolkit.ColorItem(Colors.Gold, "Gold"));
			this.cpColor.AvailableColors.Add(new Xceed.Wpf.Toolkit.ColorItem(Colors.Wheat, "Wheat"));
			this.cpColor.AvailableColors.Add(new Xceed.Wpf.Toolkit.ColorItem(Colors.LawnGreen, "LawnGreen"));
			this.cpColor.AvailableColors.Add(new Xceed.Wpf.Toolkit.ColorItem(Colors.Maroon, "Maroon"));
			this.cpColor.AvailableColors.Add(new Xceed.Wpf.Toolkit.ColorItem(Colors.DeepSkyBlue, "DeepSkyBlue"));
			this.cpColor.AvailableColors.Add(new Xceed.Wpf.Toolkit.ColorItem(Colors.Lime, "Lime"));

			this.cpColor.ShowAdvancedButton = false;
			this.cpColor.ShowStandardColors = false;
			this.cpColor.ShowAvailableColors = true;
			// This is set before the handler is attached, so the initial value does not run
			// OnSelectedColorChanged or raise ColorChanged.
			this.cpColor.SelectedColor = Colors.Blue;
			this.cpColor.SelectedColorChanged += this.OnSelectedColorChanged;
		}

		public bool? Selected
		{
			get { return (bool?)this.GetValue(SelectedPropetry); }
			set { this.SetValue(SelectedPropetry, value); }
		}

		public Color SelectedColor
		{
			get { return (Color)this.GetValue(SelectedColorPropetry); }
			set { this.SetValue(SelectedColorPropetry, value); }
		}

		/// <summary>
		/// Runs on a user pick. Copying the color into SelectedColor fires OnColorChanged, which
		/// sets the picker to the value it already holds (an equal value raises no further change)
		/// and raises ColorChanged. This handler then raises it again, so a pick that changes the
		/// color reaches listeners twice.
		/// </summary>
		private void OnSelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
		{
			this.SelectedColor = this.cpColor.SelectedColor;
			if (this.ColorChanged != null)
				this.ColorChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Also runs when callers set SelectedColor in code, so the picker follows the property and
		/// ColorChanged is raised even without a user pick.
		/// </summary>
		private static void OnColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			CurveSelector self = d as CurveSelector;

			if (self is not null)
			{
				self.cpColor.SelectedColor = self.SelectedColor;
				if (self.ColorChanged != null)
					self.ColorChanged(self, EventArgs.Empty);
			}
		}

		/// <summary>
		/// The null check covers a change that arrives before the named check box has been created.
		/// In that case the value is not mirrored into it.
		/// </summary>
		private static void OnCheckChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			CurveSelector self = d as CurveSelector;
			if (self is not null && self.chkSelect is not null)
				self.chkSelect.IsChecked = (bool?)e.NewValue;
		}

		/// <summary>
		/// IsChecked is a bool?, so a null state passes straight into Selected. If that assignment
		/// changes Selected, OnCheckChanged writes the same value back to the box before
		/// SelectionChanged is raised.
		/// </summary>
		private void ChkSelect_Click(object sender, RoutedEventArgs e)
		{
			this.Selected = this.chkSelect.IsChecked;
			if (this.SelectionChanged != null)
				this.SelectionChanged(this, EventArgs.Empty);
		}
	}
}
