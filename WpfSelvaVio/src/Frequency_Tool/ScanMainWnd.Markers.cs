/*
 * Manages frequency markers on the scan chart. Each marker is a vertical line annotation whose Tag
 * holds its Marker, and it can be paired with a box annotation whose Tag points back to that line
 * to show the marker's bandwidth. The shared _markerMenu context menu gets its Tag set to the
 * right-clicked line in OnMarkerContextMenuOpening, and the edit and delete handlers read that Tag
 * afterwards. The _markers collection is the data source: it is loaded from or saved to CSV files,
 * and LoadMarkers rebuilds every marker annotation from it. Show-all command handlers and Y-axis
 * range selectors sit alongside the marker code.
 */
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals.Annotations;
using Abt.Controls.SciChart.Visuals.Axes;
using ReactiveUI;
using Serilog;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Linq;
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ColorConverter = System.Windows.Media.ColorConverter;
using ComboBox = System.Windows.Controls.ComboBox;


namespace Wpf_SelvaVio.Frequency_Tool
{
  /// <summary>
  /// Interaction logic for ScanMainWnd.xaml
  /// </summary>
  public partial class ScanMainWnd : ReactiveWindow<ViewModels.ScanMainWndViewModel>
  {

    /// <summary>
    /// Asks for confirmation, then removes the paired bandwidth box (found by its Tag), the line
    /// itself and its Marker from _markers. The target comes from _markerMenu.Tag, so this depends
    /// on OnMarkerContextMenuOpening having run first. The event is marked handled even when the
    /// user answers No.
    /// </summary>
    private void OnMarkerDeleteClick(object sender, RoutedEventArgs e)
    {
      VerticalLineAnnotation vla = _markerMenu.Tag as VerticalLineAnnotation;
      if (vla != null)
      {
        string sMsg = "Selected marker will be removed.\n";
        sMsg += "Are you sure?";
        if (MessageBox.Show(this, sMsg, "SelvaVio", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
          BoxAnnotation boxAnno = FindBandwidthAnnotation(vla);
          if (boxAnno != null)
          {
            this.sciChart.Annotations.Remove(boxAnno);
          }
          this.sciChart.Annotations.Remove(vla);
          _markers.Remove(vla.Tag as Marker);
        }

        e.Handled = true;
      }
    }

    /// <summary>
    /// Writes the dialog's values back into the same Marker object that the line holds in its Tag,
    /// then re-applies them to the existing annotations. The bandwidth is remembered as the default
    /// for the next marker created.
    /// </summary>
    private void OnMarkerEditClick(object sender, RoutedEventArgs e)
    {
      VerticalLineAnnotation vla = _markerMenu.Tag as VerticalLineAnnotation;
      if (vla != null)
      {
        Marker marker = vla.Tag as Marker;
        if (marker != null)
        {
          MarkerEditWnd wndEdit = new MarkerEditWnd
          {
            Owner = this,
            Marker = marker
          };

          if (wndEdit.ShowDialog() == true)
          {
            marker.Name = wndEdit.MarkerName;
            marker.Frequency = wndEdit.Frequency;
            marker.Bandwidth = wndEdit.Bandwidth;
            marker.ShowName = wndEdit.ShowAlias;
            marker.ShowFrequency = wndEdit.ShowFreq;
            marker.Color = wndEdit.SelectedColor;
            UpdateMarker(vla, marker);
            this._lastMarkerBandwidth = marker.Bandwidth;
          }

          e.Handled = true;
        }
      }
    }

    /// <summary>
    /// The collection is cleared before Load runs, and the chart is rebuilt from _markers whether
    /// Load returned cleanly, returned a warning text or threw. A non-empty returned string is only
    /// shown as a warning and is not treated as a failure.
    /// </summary>
    private void LoadMarkersFile()
    {
      System.Windows.Forms.OpenFileDialog dlgOpen = new System.Windows.Forms.OpenFileDialog();
      dlgOpen.Multiselect = false;
      dlgOpen.Filter = "Frequency marker file (*.csv)|*.csv";
      if (dlgOpen.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        this._markers.Clear();

        try
        {
          string sError = this._markers.Load(dlgOpen.FileName);
          if (!string.IsNullOrEmpty(sError))
          {
            MessageBox.Show(this, sError, "SelvaVio", MessageBoxButton.OK, MessageBoxImage.Warning);
          }
        }
        catch (Exception ex)
        {
          Log.WriteStringToLog(ex, "LoadMarkersFile");
          MessageBox.Show(this, ex.Message, "SelvaVio", MessageBoxButton.OK, MessageBoxImage.Stop);
        }

        this.LoadMarkers();
      }
    }


    private void BtnOpenMarkerFile_Click(object sender, RoutedEventArgs e)
    {
      LoadMarkersFile();
    }



    /// <summary>
    /// Applies a Marker's values to a line annotation and keeps its bandwidth box in step. A box is
    /// created only when Bandwidth is greater than 0 and none exists yet, and an existing box is
    /// removed when Bandwidth is 0 or less. The box spans the full Y range set by _MinY/_MaxY at
    /// the time it is created.
    /// </summary>
    private void UpdateMarker(VerticalLineAnnotation vla, Marker marker)
    {
      double dFreqMHz = DataConverter.FreqHzToMHz(marker.Frequency, 3);
      vla.CoordinateMode = AnnotationCoordinateMode.Absolute;
      vla.X1 = dFreqMHz;

      if (!string.IsNullOrEmpty(marker.Name))
      {
        vla.ToolTip = string.Format("{0}: {1} MHz", marker.Name, dFreqMHz);
      }
      else
      {
        vla.ToolTip = string.Format("{0} MHz", dFreqMHz);
      }

      vla.Stroke = new SolidColorBrush(marker.Color);
      vla.Opacity = 0.8;
      // A label is needed if either the name or the frequency is to be shown.
      vla.ShowLabel = marker.ShowName || marker.ShowFrequency;


      BoxAnnotation boxAnno = FindBandwidthAnnotation(vla);

      if (boxAnno == null)
      {
        // Create a new bandwidth box annotation
        if (marker.Bandwidth > 0)
        {
          boxAnno = new BoxAnnotation();
          boxAnno.BorderThickness = new Thickness(2);
          boxAnno.Y1 = _MinY;
          boxAnno.Y2 = _MaxY;
          boxAnno.Opacity = 0.8;
          boxAnno.ContextMenu = _markerMenu;
          boxAnno.ContextMenuOpening += OnMarkerContextMenuOpening;
          boxAnno.Tag = vla;
          this.sciChart.Annotations.Add(boxAnno);
        }
      }
      else
      {
        // Remove or update existing annotation
        if (marker.Bandwidth <= 0)
        {
          // Remove the box annotation
          this.sciChart.Annotations.Remove(boxAnno);
        }
      }

      if (boxAnno != null)
      {
        // The box is centred on the marker. For example, 100 MHz with a 2 MHz bandwidth gives a
        // box from X1 = 99 to X2 = 101.
        double dBandwidthMHz = DataConverter.FreqHzToMHz(marker.Bandwidth, 3);
        boxAnno.X1 = dFreqMHz - dBandwidthMHz / 2.0;
        boxAnno.X2 = dFreqMHz + dBandwidthMHz / 2.0;
        boxAnno.Background = new SolidColorBrush(marker.Color);
      }


      // The label text is the name alone, the name plus the frequency on a second line, or the
      // frequency alone. The frequency is formatted to two decimals, so 101.2345 MHz shows as
      // "101.23".
      if (vla.ShowLabel)
      {
        // Update the first label of vertical line annotation
        string sLabel = "";
        if (marker.ShowName)
        {
          sLabel += marker.Name;
          if (marker.ShowFrequency)
          {
            sLabel += "\n" + string.Format("{0:F2}", Math.Round(dFreqMHz, 2));
          }
        }
        else if (marker.ShowFrequency)
        {
          sLabel += string.Format("{0:F2}", Math.Round(dFreqMHz, 2));
        }

        // Only the first label is used, which assumes the annotation already has at least one
        // label by the time ShowLabel is true.
        AnnotationLabel anLbl = vla.AnnotationLabels[0];
        if (anLbl != null)
        {
          anLbl.Text = sLabel;
          anLbl.Opacity = 0.8;
          anLbl.ContextMenu = _markerMenu;
          anLbl.ContextMenuOpening += OnMarkerContextMenuOpening;
          anLbl.Tag = vla;
        }
      }



    }

    /// <summary>
    /// Does a linear scan of the chart annotations. A box belongs to the line when its Tag is that
    /// exact line instance (reference equality). Returns the first match, or null if there is none.
    /// </summary>
    private BoxAnnotation FindBandwidthAnnotation(VerticalLineAnnotation vla)
    {
      foreach (IAnnotation an in sciChart.Annotations)
      {
        if (an is BoxAnnotation)
        {
          BoxAnnotation boxAnnotation = an as BoxAnnotation;
          if (boxAnnotation.Tag == vla)
          {
            return boxAnnotation;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Removes every vertical line annotation and every box tagged with one, but leaves _markers
    /// untouched. The matches are copied into a list first, because removing items while
    /// enumerating the live annotation collection would modify it during enumeration.
    /// </summary>
    private void ClearAllMarkers()
    {
      List<IAnnotation> lstMarkers = this.sciChart.Annotations.Where(annotation => annotation is VerticalLineAnnotation
        || (annotation is BoxAnnotation && ((BoxAnnotation)annotation).Tag is VerticalLineAnnotation)).ToList();

      foreach (IAnnotation anno in lstMarkers)
      {
        this.sciChart.Annotations.Remove(anno);
      }
    }

    /// <summary>
    /// Replaces the chart's marker annotations with one per entry in _markers. Any exception is
    /// logged and shown to the user instead of being propagated.
    /// </summary>
    private void LoadMarkers()
    {
      // Remove all current markers in graph
      try
      {
        ClearAllMarkers();

        // Create graph annotations
        foreach (Marker marker in this._markers)
        {
          AddMarker(marker);
        }
      }
      catch (Exception ex)
      {
        Log.WriteStringToLog(ex, "LoadMarkers");
        MessageBox.Show(this, ex.Message, "SelvaVio", MessageBoxButton.OK, MessageBoxImage.Stop);
      }
    }

    /// <summary>
    /// UpdateMarker runs before the line is added, so a bandwidth box, if one is created, enters
    /// the chart ahead of its line. Setting Tag to the Marker is what the edit and delete handlers
    /// rely on.
    /// </summary>
    private void AddMarker(Marker marker)
    {
      VerticalLineAnnotation vla = new VerticalLineAnnotation();
      vla.StrokeThickness = 2.0;
      vla.LabelPlacement = LabelPlacement.TopRight;

      UpdateMarker(vla, marker);
      vla.ContextMenu = _markerMenu;
      vla.ContextMenuOpening += OnMarkerContextMenuOpening;
      vla.Tag = marker;
      this.sciChart.Annotations.Add(vla);
    }



    /// <summary>
    /// Turns whichever element was right-clicked into the owning line annotation. A line is used
    /// directly, while labels and boxes hold their line in Tag, so the menu handlers always receive
    /// a line.
    /// </summary>
    private void OnMarkerContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
      if (sender is VerticalLineAnnotation)
      {
        VerticalLineAnnotation vla = sender as VerticalLineAnnotation;
        _markerMenu.Tag = vla;
      }
      else if (sender is AnnotationLabel)
      {
        AnnotationLabel anLbl = sender as AnnotationLabel;
        _markerMenu.Tag = anLbl.Tag;
      }
      else if (sender is BoxAnnotation)
      {
        BoxAnnotation boxAnno = sender as BoxAnnotation;
        _markerMenu.Tag = boxAnno.Tag;
      }
    }


    private void MnuLoadMarkerFile_Click(object sender, RoutedEventArgs e)
    {
      LoadMarkersFile();
    }

    /// <summary>
    /// Converts the last mouse X pixel position to an X-axis data value in MHz and rounds it to a
    /// whole number, so 433.6 becomes 434. Nothing happens if that value falls outside the visible
    /// start/stop range. The marker is added to _markers and to the chart only if the dialog is
    /// confirmed.
    /// </summary>
    private void MnuAddMarker_Click(object sender, RoutedEventArgs e)
    {
      double dMarkerFreqMHz = Math.Round(sciChart.XAxis.GetCurrentCoordinateCalculator().GetDataValue(_ptSciChartMousePosition.X), 0);
      if (dMarkerFreqMHz >= this._StartFreqVisMHz && dMarkerFreqMHz <= this._StopFreqVisMHz)
      {
        int dMarkerFreq = DataConverter.FreqMHzToHz(dMarkerFreqMHz);

        MarkerEditWnd wndEdit = new MarkerEditWnd
        {
          Owner = this
        };

        // New markers start red, with both label flags off and the bandwidth last used in an edit
        // or create.
        Marker marker = new Marker()
        {
          Frequency = dMarkerFreq,
          Name = "Marker",
          Color = System.Windows.Media.Colors.Red,
          ShowName = false,
          ShowFrequency = false,
          Bandwidth = this._lastMarkerBandwidth
        };

        wndEdit.Title = "Create new marker";
        wndEdit.Marker = marker;

        if (wndEdit.ShowDialog() == true)
        {
          marker.Name = wndEdit.MarkerName;
          marker.Frequency = wndEdit.Frequency;
          marker.Bandwidth = wndEdit.Bandwidth;
          marker.ShowName = wndEdit.ShowAlias;
          marker.ShowFrequency = wndEdit.ShowFreq;
          marker.Color = wndEdit.SelectedColor;
          this._markers.Add(marker);
          AddMarker(marker);
          this._lastMarkerBandwidth = marker.Bandwidth;
        }
      }
    }

    /// <summary>
    /// Clears both the chart annotations and the collection, without the confirmation that single
    /// deletes ask for.
    /// </summary>
    private void MnuDeleteAllmarkers_Click(object sender, RoutedEventArgs e)
    {
      ClearAllMarkers();
      this._markers.Clear();
    }

    /// <summary>
    /// Any exception from Save is logged and shown to the user instead of being propagated.
    /// </summary>
    private void MnuSaveMarkers_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        this._markers.Save("");
      }
      catch (Exception ex)
      {
        Log.WriteStringToLog(ex, "MnuSaveMarkers_Click");
        MessageBox.Show(this, ex.Message, "SelvaVio", MessageBoxButton.OK, MessageBoxImage.Stop);
      }
    }

    /// <summary>
    /// Nothing is saved if the dialog is cancelled; errors are logged and shown to the user.
    /// </summary>
    private void MnuSaveMarkersAs_Click(object sender, RoutedEventArgs e)
    {
      System.Windows.Forms.SaveFileDialog dlgSave = new System.Windows.Forms.SaveFileDialog();
      dlgSave.Filter = "Frequency marker file (*.csv)|*.csv";
      if (dlgSave.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        try
        {
          this._markers.Save(dlgSave.FileName);
        }
        catch (Exception ex)
        {
          Log.WriteStringToLog(ex, "MnuSaveMarkersAs_Click");
          MessageBox.Show(this, ex.Message, "SelvaVio", MessageBoxButton.OK, MessageBoxImage.Stop);
        }
      }
    }

    private void ShowAll_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      ShowAllDevices();
    }

    /// <summary>
    /// The command is enabled as soon as any device is not Visible. An empty device list leaves it
    /// disabled.
    /// </summary>
    private void ShowAll_Enabled(object sender, CanExecuteRoutedEventArgs e)
    {
      foreach (ScanDeviceItem item in this._ListDevices)
      {
        if (item.ItemVisibility != Visibility.Visible)
        {
          e.CanExecute = true;
          return;
        }
      }
      e.CanExecute = false;
    }

    /// <summary>
    /// Parses the selected item's content as an int, so non-numeric content throws FormatException.
    /// _MaxY is stored even while the axis has no VisibleRange, and bandwidth boxes created later
    /// use it. The axis and the overlays are updated only once a range exists.
    /// </summary>
    private void CmbUpperRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      this._MaxY = int.Parse(((ComboBoxItem)e.AddedItems[0]).Content.ToString());
      if (sciChart.YAxes[0].VisibleRange != null)
      {
        sciChart.YAxes[0].VisibleRange.Max = this._MaxY;
        UpateChTvOnGraph();
      }
    }

    /// <summary>
    /// Mirrors the upper-range handler for the axis minimum, which new bandwidth boxes use as their
    /// Y1.
    /// </summary>
    private void CmbLowerRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      this._MinY = int.Parse(((ComboBoxItem)e.AddedItems[0]).Content.ToString());
      if (sciChart.YAxes[0].VisibleRange != null)
      {
        sciChart.YAxes[0].VisibleRange.Min = this._MinY;
        UpateChTvOnGraph();
      }
    }
  }
}
