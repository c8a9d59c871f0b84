/*
 * Part of the scan window: it loads saved scan curves into the chart, shuts down scanning and
 * timers when the window closes, and builds the right-click menu over the device tree. Data from a
 * file arrives as a dictionary keyed by curve name, and each recognised key becomes two renderable
 * series that share one data series, one for the main chart and one for the overview. A
 * right-click finds the device row under the mouse and passes it to ShowContextMenu. The menu's
 * range commands forward to SetSelectedRanges or ClearRanges and then drop the menu.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Abt.Controls.SciChart.Model;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals.RenderableSeries;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.CSharp.RuntimeBinder;
using ReactiveUI;
using SeldeVo;
using Wpf_SelvaVio;
using Wpf_SelvaVio.Frequency_Tool.ViewModels;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Frequency_Tool
{
	public partial class ScanMainWnd : ReactiveWindow<ScanMainWndViewModel>, IComponentConnector
	{
		/// <summary>
		/// Sets up the axes and then rebuilds the file series collections from DictData. Only the
		/// keys fileRssa, fileRssb, fileRssab, fileMaxRssa and fileMaxRssb are used; other keys are
		/// skipped. Each matched key ticks its checkbox and adds a line or mountain series to both
		/// _fileLineDataSeries and _fileOverviewDataSeries.
		/// </summary>
		private void InitGraphFromFile(Dictionary<string, XyDataSeries<double, double>> DictData, double Minimum_y, double Maximum_y, double Minimum_x, double Maximum_x)
		{
			try
			{
				double minY = Minimum_y;
				double maxY = Maximum_y;
				double minX = Minimum_x;
				double maxX = Maximum_x;
				// With an empty dictionary only the message is shown; the axes and the series
				// already loaded stay as they are.
				if (DictData.Count == 0)
				{
					string message = "No data";
					MessageBox.Show(this, message, "SelvaVio", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				}
				else
				{
					// The X limits are widened so that the configured scan span always fits. For
					// example, file limits of 100–500 MHz with a start of 80 and a stop of 400
					// give 80–500.
					if (_StartFreqMHz < minX)
					{
						minX = _StartFreqMHz;
					}
					if (_StopFreqMHz > maxX)
					{
						maxX = _StopFreqMHz;
					}
					// The visible window comes from _StartFreqVisMHz/_StopFreqVisMHz, while
					// minX/maxX set the full extent.
					InitGraph(minY, maxY, _StartFreqVisMHz, _StopFreqVisMHz, minX, maxX);
					// Clearing here drops the series from any file loaded earlier, so the curves
					// of two loads never mix.
					_fileLineDataSeries.Clear();
					_fileOverviewDataSeries.Clear();
					foreach (KeyValuePair<string, XyDataSeries<double, double>> keyValuePair in DictData)
					{
						// string.Compare uses a culture-sensitive comparison, and a result of 0
						// means the strings are equal.
						if (string.Compare(keyValuePair.Key, "fileRssa") == 0)
						{
							fileRssa.IsChecked = true;
							FastLineRenderableSeries fastLineRenderableSeries = new FastLineRenderableSeries();
							fastLineRenderableSeries.Tag = "fileRssa";
							// The colour is looked up by tag. A tag missing from _DataSeriesColors
							// throws, and the catch below reports that as a failed load.
							fastLineRenderableSeries.SeriesColor = _DataSeriesColors[(string)fastLineRenderableSeries.Tag];
							fastLineRenderableSeries.DataSeries = keyValuePair.Value;
							_fileLineDataSeries.Add(fastLineRenderableSeries);
							// The overview copy points at the same DataSeries object, so both
							// charts draw the same points without copying them.
							FastLineRenderableSeries fastLineRenderableSeries2 = new FastLineRenderableSeries();
							fastLineRenderableSeries2.Tag = fastLineRenderableSeries.Tag;
							fastLineRenderableSeries2.SeriesColor = _DataSeriesColors[(string)fastLineRenderableSeries.Tag];
							fastLineRenderableSeries2.DataSeries = fastLineRenderableSeries.DataSeries;
							_fileOverviewDataSeries.Add(fastLineRenderableSeries2);
						}
						if (string.Compare(keyValuePair.Key, "fileRssb") == 0)
						{
							fileRssb.IsChecked = true;
							FastLineRenderableSeries fastLineRenderableSeries3 = new FastLineRenderableSeries();
							fastLineRenderableSeries3.Tag = "fileRssb";
							fastLineRenderableSeries3.DataSeries = keyValuePair.Value;
							fastLineRenderableSeries3.SeriesColor = _DataSeriesColors[(string)fastLineRenderableSeries3.Tag];
							_fileLineDataSeries.Add(fastLineRenderableSeries3);
							FastLineRenderableSeries fastLineRenderableSeries4 = new FastLineRenderableSeries();
							fastLineRenderableSeries4.Tag = fastLineRenderableSeries3.Tag;
							fastLineRenderableSeries4.SeriesColor = _DataSeriesColors[(string)fastLineRenderableSeries3.Tag];
							fastLineRenderableSeries4.DataSeries = fastLineRenderableSeries3.DataSeries;
							_fileOverviewDataSeries.Add(fastLineRenderableSeries4);
						}
						if (string.Compare(keyValuePair.Key, "fileRssab") == 0)
						{
							fileRssab.IsChecked = true;
							FastLineRenderableSeries fastLineRenderableSeries5 = new FastLineRenderableSeries();
							fastLineRenderableSeries5.Tag = "fileRssab";
							fastLineRenderableSeries5.DataSeries = keyValuePair.Value;
							fastLineRenderableSeries5.SeriesColor = _DataSeriesColors[(string)fastLineRenderableSeries5.Tag];
							_fileLineDataSeries.Add(fastLineRenderableSeries5);
							FastLineRenderableSeries fastLineRenderableSeries6 = new FastLineRenderableSeries();
							fastLineRenderableSeries6.Tag = fastLineRenderableSeries5.Tag;
							fastLineRenderableSeries6.SeriesColor = _DataSeriesColors[(string)fastLineRenderableSeries5.Tag];
							fastLineRenderableSeries6.DataSeries = fastLineRenderableSeries5.DataSeries;
							_fileOverviewDataSeries.Add(fastLineRenderableSeries6);
						}
						if (string.Compare(keyValuePair.Key, "fileMaxRssa") == 0)
						{
							fileMaxRssa.IsChecked = true;
							// The max-hold curves are drawn as filled areas. ZeroLineY = minY
							// fills down to the bottom of the Y range, and opacity 0.5 keeps the
							// line curves underneath visible.
							FastMountainRenderableSeries fastMountainRenderableSeries = new FastMountainRenderableSeries();
							fastMountainRenderableSeries.Tag = "fileMaxRssa";
							fastMountainRenderableSeries.DataSeries = keyValuePair.Value;
							fastMountainRenderableSeries.ZeroLineY = minY;
							fastMountainRenderableSeries.SeriesColor = _DataSeriesColors[(string)fastMountainRenderableSeries.Tag];
							fastMountainRenderableSeries.AreaBrush = new SolidColorBrush(_DataSeriesColors[(string)fastMountainRenderableSeries.Tag]);
							fastMountainRenderableSeries.Opacity = 0.5;
							// Only the main-chart copy gets the selected-series style; the
							// overview copy is built without it.
							fastMountainRenderableSeries.SelectedSeriesStyle = (Style)base.Resources["SelectedMountainStyle"];
							_fileLineDataSeries.Add(fastMountainRenderableSeries);
							FastMountainRenderableSeries fastMountainRenderableSeries2 = new FastMountainRenderableSeries();
							fastMountainRenderableSeries2.ZeroLineY = minY;
							fastMountainRenderableSeries2.Tag = fastMountainRenderableSeries.Tag;
							fastMountainRenderableSeries2.SeriesColor = _DataSeriesColors[(string)fastMountainRenderableSeries.Tag];
							fastMountainRenderableSeries2.AreaBrush = new SolidColorBrush(_DataSeriesColors[(string)fastMountainRenderableSeries.Tag]);
							fastMountainRenderableSeries2.Opacity = 0.5;
							fastMountainRenderableSeries2.DataSeries = fastMountainRenderableSeries.DataSeries;
							_fileOverviewDataSeries.Add(fastMountainRenderableSeries2);
						}
						if (string.Compare(keyValuePair.Key, "fileMaxRssb") == 0)
						{
							fileMaxRssb.IsChecked = true;
							FastMountainRenderableSeries fastMountainRenderableSeries3 = new FastMountainRenderableSeries();
							fastMountainRenderableSeries3.Tag = "fileMaxRssb";
							fastMountainRenderableSeries3.DataSeries = keyValuePair.Value;
							fastMountainRenderableSeries3.ZeroLineY = minY;
							fastMountainRenderableSeries3.SeriesColor = _DataSeriesColors[(string)fastMountainRenderableSeries3.Tag];
							fastMountainRenderableSeries3.AreaBrush = new SolidColorBrush(_DataSeriesColors[(string)fastMountainRenderableSeries3.Tag]);
							fastMountainRenderableSeries3.Opacity = 0.5;
							fastMountainRenderableSeries3.SelectedSeriesStyle = (Style)base.Resources["SelectedMountainStyle"];
							_fileLineDataSeries.Add(fastMountainRenderableSeries3);
							FastMountainRenderableSeries fastMountainRenderableSeries4 = new FastMountainRenderableSeries();
							fastMountainRenderableSeries4.ZeroLineY = minY;
							fastMountainRenderableSeries4.Tag = fastMountainRenderableSeries3.Tag;
							fastMountainRenderableSeries4.SeriesColor = _DataSeriesColors[(string)fastMountainRenderableSeries3.Tag];
							fastMountainRenderableSeries4.AreaBrush = new SolidColorBrush(_DataSeriesColors[(string)fastMountainRenderableSeries3.Tag]);
							fastMountainRenderableSeries4.Opacity = 0.5;
							fastMountainRenderableSeries4.DataSeries = fastMountainRenderableSeries3.DataSeries;
							_fileOverviewDataSeries.Add(fastMountainRenderableSeries4);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any series added before the exception stay in the collections; the error is
				// logged and the user is told the load failed.
				Log.WriteStringToLog(ex, "InitGraphFromFile");
				string failMessage = "Load operation failed";
				MessageBox.Show(this, failMessage, "SelvaVio", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// A running scan is stopped before the timers so that nothing keeps feeding the chart
			// while the window closes. The close itself is never cancelled.
			if (IsScanRunning())
			{
				StopScan();
			}
			_DifferenceTimer.Stop();
			_AutoSaveTimer.Stop();
		}

		private void LvwDevices_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Marking the event handled keeps the default right-click handling from running after
			// this one.
			e.Handled = true;
			// The hit-tested visual is usually a child element inside a row, so the loop climbs
			// the visual tree until it reaches the enclosing TreeListViewItem.
			DependencyObject parent = VisualTreeHelper.HitTest(lvwDevices, Mouse.GetPosition(lvwDevices)).VisualHit;
			while (parent != null && !(parent is TreeListViewItem))
			{
				parent = VisualTreeHelper.GetParent(parent);
			}
			if (parent != null)
			{
				ShowContextMenu((TreeListViewItem)parent);
				return;
			}
			// If the click landed outside any row, the selected row is used; if there is none, the
			// menu is built without a device.
			if (lvwDevices.SelectedItem != null)
			{
				ShowContextMenu((TreeListViewItem)lvwDevices.SelectedItem);
				return;
			}
			ShowContextMenu(null);
		}

		private void SelectRanges_Click(object sender, RoutedEventArgs e)
		{
			SetSelectedRanges(true);
			// The window's menu is removed after the command, so the next right-click builds a new
			// one.
			base.ContextMenu = null;
		}

		private void ClearRanges_Click(object sender, RoutedEventArgs e)
		{
			ClearRanges(true);
			base.ContextMenu = null;
		}

		/// <summary>
		/// Builds and opens the window's context menu. A passed row supplies its device and becomes
		/// selected.
		/// </summary>
		private void ShowContextMenu(TreeListViewItem element = null)
		{
			try
			{
				int selectedCount = 0;
				ContextMenu contextMenu = null;
				WDevice device = null;
				if (element != null)
				{
					device = ((ScanDeviceItem)element.Header).Device;
					element.IsSelected = true;
				}
				// Counts the selected ranges across every device. GetNum and IsSelected are called
				// through dynamic, so the plugin object only needs methods with those names. If
				// one is missing, the runtime binder throws and the catch below discards the menu.
				for (int i = 0; i < _ListDevices.Count; i++)
				{
					object scanControlInterface = PluginMgr.GetScanControlInterface(_ListDevices[i].Device.DeviceModel);
					int rangeCount = ((dynamic)scanControlInterface).GetNum(_ListDevices[i].ScanControl);
					for (int j = 0; j < rangeCount; j++)
					{
						if (((dynamic)scanControlInterface).IsSelected(_ListDevices[i].ScanControl, j))
						{
							selectedCount++;
						}
					}
				}
				// The menu opens only when at least one range is selected somewhere or a device
				// row was clicked; otherwise the right-click shows nothing.
				if (selectedCount > 0 || device != null)
				{
					contextMenu = new ContextMenu();
					MenuItem menuItem = null;
					string header = "-";
					menuItem = new MenuItem();
					menuItem.Click += SelectRanges_Click;
					menuItem.Header = "Set selected ranges";
					contextMenu.Items.Add(menuItem);
					menuItem = new MenuItem();
					menuItem.Click += ClearRanges_Click;
					header = "Clear selected ranges";
					menuItem.Header = header;
					contextMenu.Items.Add(menuItem);
					// The predefined-range submenu appears only for a device whose main processor
					// is an IRemoteScanDevice with a non-empty PredefinedSanRanges list.
					if (device != null && device.MainProcessor is IRemoteScanDevice)
					{
						IRemoteScanDevice remoteScanDevice = (IRemoteScanDevice)device.MainProcessor;
						List<RemoteScanRange> predefinedSanRanges = remoteScanDevice.PredefinedSanRanges;
						if (predefinedSanRanges != null && predefinedSanRanges.Count > 0)
						{
							menuItem = new MenuItem();
							menuItem.Click += BtnPredefinedScanRange_Click;
							header = "Predefined ranges:";
							menuItem.Header = header;
							MenuItem subItem;
							foreach (RemoteScanRange remoteScanRange in predefinedSanRanges)
							{
								// Each entry shows its bounds converted from Hz to MHz, and its
								// Tag carries the RemoteScanRange for the click handler.
								subItem = new MenuItem
								{
									Header = string.Format("{0}-{1} MHz", DataConverter.FreqHzToMHz(remoteScanRange.MinFreqHz, 0), DataConverter.FreqHzToMHz(remoteScanRange.MaxFreqHz, 0)),
									Tag = remoteScanRange
								};
								subItem.Click += BtnPredefinedScanRange_Click;
								menuItem.Items.Add(subItem);
							}
							// "Full band" spans from the first entry's MinFreqHz to the last
							// entry's MaxFreqHz in RemoteScanRanges, so the list is expected in
							// ascending order. For example, 20–500 and 500–3000 MHz give 20–3000.
							// An empty list or a collection that is not a List throws, and the
							// catch discards the menu.
							subItem = new MenuItem
							{
								Header = "Full band",
								Tag = new RemoteScanRange
								{
									MinFreqHz = ((List<RemoteScanRange>)remoteScanDevice.RemoteScanRanges)[0].MinFreqHz,
									MaxFreqHz = ((List<RemoteScanRange>)remoteScanDevice.RemoteScanRanges)[((List<RemoteScanRange>)remoteScanDevice.RemoteScanRanges).Count - 1].MaxFreqHz
								}
							};
							subItem.Click += BtnPredefinedScanRange_Click;
							menuItem.Items.Add(subItem);
							contextMenu.Items.Add(menuItem);
						}
					}
					// The menu is attached to the window and opened at once; the range command
					// handlers detach it again.
					base.ContextMenu = contextMenu;
					base.ContextMenu.IsOpen = true;
				}
			}
			catch (Exception ex)
			{
				// Any failure while building the menu is logged and leaves the window without a
				// context menu.
				Log.WriteStringToLog(ex, "ShowContextMenu");
				base.ContextMenu = null;
			}
		}
	}
}
