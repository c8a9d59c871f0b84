/*
 * Displays a unit's channel memory as two lists: the groups of the manager's ChMem on the left and
 * the channels of the selected group beside them. The window stays empty until
 * InjectChMemDependencies supplies the manager. The Read button asks the manager to read the
 * memory again, and its RdDone event rebuilds both lists on the UI thread. Whenever a list's items
 * are replaced, and when the window closes, any items that implement IDisposable are disposed
 * first.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SeldeVo;
using Wpf_SelvaVio.Plugin.ViewModels;

namespace Wpf_SelvaVio.Plugin
{
    /// <summary>
    /// Shows the channel memory of a unit: its groups, and the channels of the selected group with
    /// their frequency and state. Read reads the memory from the unit again.
    /// </summary>
    public class ChMemViewWnd : Window
    {
        private readonly ListBox _lstGroups;
        private readonly ListBox _lstChannels;
        private readonly Button _btnRead;
        private WDevice _device;
        private IChMemMgr _chMemMgr;
        private IChMemProcessor _chMemProcessor;

        public ChMemViewWnd()
        {
            _lstGroups = new ListBox() { Width = 200, Margin = new Thickness(5), DisplayMemberPath = "GroupIndexName" };
            _lstGroups.SelectionChanged += OnGroups_SelectionChanged;
            _lstChannels = new ListBox() { Margin = new Thickness(5), DisplayMemberPath = "Text" };
            _btnRead = new Button() { Content = "Read", MinWidth = 80, Margin = new Thickness(5), HorizontalAlignment = HorizontalAlignment.Right };
            _btnRead.Click += OnRead_Click;

            DockPanel panel = new DockPanel();
            // The button is added first and docked to the bottom, so it spans the full width; the
            // groups dock left; the channels list is the last child, so it fills the space that
            // remains.
            DockPanel.SetDock(_btnRead, Dock.Bottom);
            DockPanel.SetDock(_lstGroups, Dock.Left);
            panel.Children.Add(_btnRead);
            panel.Children.Add(_lstGroups);
            panel.Children.Add(_lstChannels);
            Content = panel;
            Closed += OnChMemViewWnd_Closed;
        }

        /// <summary>
        /// The unit whose memory is shown, the manager that reads it and the processor that holds
        /// it; without a manager the window stays empty.
        /// </summary>
        public void InjectChMemDependencies(WDevice device, IChMemMgr chMemMgr, IChMemProcessor chMemProcessor)
        {
            _device = device;
            _chMemMgr = chMemMgr;
            _chMemProcessor = chMemProcessor;
            // Serial may be null, so the title then ends in " - " with no number.
            Title = device != null ? string.Format("{0} - {1} channel memory", WDevice.GetCommercialName(device.DeviceModel), device.Serial?.Value) : "Channel memory";
            if (_chMemMgr != null)
                _chMemMgr.RdDone += OnChMemMgr_RdDone;
            _btnRead.IsEnabled = _chMemMgr != null;
            ShowGroups();
        }

        private void ShowGroups()
        {
            // Both lists are cleared, because the channels belong to a group that is about to be
            // replaced.
            DisposeItems(_lstGroups);
            DisposeItems(_lstChannels);
            ChMem chMem = _chMemMgr != null ? _chMemMgr.ChMem : null;
            _lstGroups.ItemsSource = chMem != null ? chMem.Groups.Select(g => new ChMemGroupViewModel(g)).ToList() : null;
            // Setting SelectedIndex raises SelectionChanged, which fills the channel list with the
            // first group's channels. With no groups the channel list stays empty.
            if (_lstGroups.Items.Count > 0)
                _lstGroups.SelectedIndex = 0;
        }

        private void OnGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DisposeItems(_lstChannels);
            ChMemGroupViewModel group = _lstGroups.SelectedItem as ChMemGroupViewModel;
            _lstChannels.ItemsSource = group != null ? group.Group.Channels.Select(c => new ChMemChannelViewModel(c)).ToList() : null;
        }

        private void OnRead_Click(object sender, RoutedEventArgs e)
        {
            // A click while a read is still running does nothing.
            if (_chMemMgr != null && !_chMemMgr.Running)
                _chMemMgr.ReadChMem(true);
        }

        private void OnChMemMgr_RdDone(object sender, ActivityDoneEventArgs e)
        {
            // RdDone can arrive on another thread. ListBoxes may only be touched on the UI thread,
            // so the call is re-posted there and handled on the second pass.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => OnChMemMgr_RdDone(sender, e)));
                return;
            }
            ShowGroups();
        }

        private void OnChMemViewWnd_Closed(object sender, EventArgs e)
        {
            // Unsubscribing keeps the manager from calling back into, and holding on to, the
            // closed window.
            if (_chMemMgr != null)
                _chMemMgr.RdDone -= OnChMemMgr_RdDone;
            DisposeItems(_lstGroups);
            DisposeItems(_lstChannels);
        }

        private static void DisposeItems(ListBox list)
        {
            if (list.ItemsSource != null)
                foreach (IDisposable item in list.ItemsSource.OfType<IDisposable>())
                    item.Dispose();
            // ItemsSource is cleared even when it is already null, so the list never shows items
            // that have been disposed.
            list.ItemsSource = null;
        }
    }
}
