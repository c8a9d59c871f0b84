/*
 * Shared base for the device-area view models. It holds the ManagedDevices source and the Devices
 * tree shown in a tree list, publishes the device count, and provides select-all and deselect-all,
 * a selection check, column-header sorting, per-column display values and a membership lookup.
 * Devices has two levels, where each entry owns Children, and every walk here covers both levels.
 * Sorting keeps the last clicked header and direction in fields, so repeated clicks on the same
 * header cycle through the sort orders.
 */
using Aga.Controls.Tree;
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using SeldeVo;
using Wpf_SelvaVio.Data;
using Wpf_SelvaVio.UC;
using SearchOption = System.IO.SearchOption;

namespace Wpf_SelvaVio.Devices.ViewModels
{
    public abstract class DevicesAreaViewModelBase : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Set once in the constructor, after a null check, so it is never null.
        /// </summary>
        protected ManagedDevices _managedDevices;

        /// <summary>
        /// Column used to define and sort the list of devices
        /// </summary>
        private  SortedGridViewColumnHeader _lastHeaderClicked = null;

        /// <summary>
        /// The direction applied by the last successful sort. It only has meaning together with
        /// _lastHeaderClicked.
        /// </summary>
        private ListSort _lastSort = ListSort.None;

        #endregion

        #region Properties



        /// <summary>
        /// Counts ManagedDevices.Items, not the Devices view list, so the two numbers can differ.
        /// </summary>
        [Reactive]
        public int DevicesCount { get; private set; }



        public ReactiveCommand<Unit, Unit> SelectAllCommand { get; }
        public ReactiveCommand<Unit, Unit> DeselectAllCommand { get; }


        public ReactiveCommand<Unit, Unit> ExpandAllViewGroups { get; }
        public ReactiveCommand<Unit, Unit> CollapseAllViewGroups { get; }

        /// <summary>
        /// The main device view list
        /// </summary>
        public ObservableCollection<ManagedDevice> Devices { get; private set; } = new ObservableCollection<ManagedDevice>();
        protected object _locker = new object();
   
        #endregion

        #region Constructor

        public DevicesAreaViewModelBase(ManagedDevices managedDevices)
        {
            // The null check runs first so that a missing source fails before any subscription is
            // made.
            this._managedDevices = managedDevices ?? throw new ArgumentNullException(nameof(managedDevices));

            managedDevices.Connect().ObserveOn(RxApp.MainThreadScheduler).Subscribe(x =>
            {
                DevicesCount = managedDevices.Items.Count();
            });

            // DisposeWith adds the command to _disposables, so it is released together with the
            // view model's other subscriptions.
            SelectAllCommand = ReactiveCommand.Create(SelectAll_Executed).DisposeWith(_disposables);

            DeselectAllCommand = ReactiveCommand.Create(DeselectAll_Executed).DisposeWith(_disposables);

        }

        #region Command methods

        private void SelectAll_Executed()
        {
            foreach (var d in Devices)
            {
                // Parents are always selected, while each child's selection follows
                // CanBeLiveMonitored.
                d.IsSelected = true;

                // Don't select remote devices
                foreach (var c in d.Children)
                {
                    c.IsSelected = c.CanBeLiveMonitored;
                }
            }
        }

        private void DeselectAll_Executed()
        {
            foreach (var d in Devices)
            {
                d.IsSelected = false;

                foreach (var c in d.Children)
                {
                    c.IsSelected = false;
                }
            }
        }

        #endregion

        #endregion

        #region Methods


        /// <summary>
        /// Returns true on the first selected item found, checking each parent before its children.
        /// With checkChildren false, a selected child alone gives false. An empty Devices also
        /// gives false.
        /// </summary>
        protected bool IsOneItemSelected(bool checkChildren = false)
        {
            foreach (var d in Devices)
            {
                if (d.IsSelected.Value)
                {
                    return true;
                }

                if (checkChildren)
                {
                    foreach (var c in d.Children)
                    {
                        if (c.IsSelected.Value)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Called from the view when a column header is clicked.
        /// </summary>
        public void ListViewColumnHeaderClicked(TreeList list, RoutedEventArgs e)
        {
            if (list == null)
                return;

            SortedGridViewColumnHeader headerClicked = e.OriginalSource as SortedGridViewColumnHeader;
            ListSort dir = ListSort.None;

            // Clicks on the padding header, or on anything that is not a
            // SortedGridViewColumnHeader, are ignored.
            if (headerClicked != null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                // A new header starts at ascending. Repeated clicks on the same header go Asc,
                // then Desc, then None, then Asc again. For example, three clicks on Model give
                // Asc, Desc, None, and a click on Type next gives Asc.
                if (headerClicked != _lastHeaderClicked)
                {
                    dir = ListSort.Asc;
                }
                else
                {
                    switch (_lastSort)
                    {
                        case ListSort.Asc:
                            dir = ListSort.Desc;
                            break;
                        case ListSort.Desc:
                            dir = ListSort.None;
                            break;
                        case ListSort.None:
                            dir = ListSort.Asc;
                            break;
                    }
                }

                var binding = headerClicked.Column.DisplayMemberBinding as System.Windows.Data.Binding;
                string sortBy = null;

                // Header to use for sorting
                if (binding != null && binding.Path != null)
                {
                    if (binding.Path.Path != null)
                    {
                        sortBy = binding.Path.Path;
                    }
                    else
                    {
                        sortBy = (string)headerClicked.Column.Header;
                    }
                }
                else // Header without binding
                {
                    sortBy = headerClicked.GetValue(GridViewColumnAttachedProperties.SortPropertyNameProperty) as string;
                }

                // A missing key or a failed sort returns before any state changes, so the header
                // arrows and _lastSort keep their previous values.
                if (!string.IsNullOrEmpty(sortBy))
                {
                    if (Sort(sortBy, dir, list) == false)
                        return;
                }
                else
                    return;

                headerClicked.SortDirection = dir;

                // The old header's arrow is cleared only after a different header has sorted
                // successfully.
                if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
                {
                    // Reset old sort
                    _lastHeaderClicked.SortDirection = ListSort.None;
                }

                _lastHeaderClicked = headerClicked;
                _lastSort = dir;
            }
        }

        /// <summary>
        /// Any exception from TreeList.Sort is logged and reported as false, which stops the caller
        /// from updating the sort state.
        /// </summary>
        private bool Sort(string sortBy, ListSort sort, TreeList listView)
        {
            try
            {
                listView.Sort(sort, new MyDataItemComparer(sort, sortBy));
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "Sort");
                return false;
            }
        }

        /// <summary>
        /// Returns the value of a column property for a node; child devices report the model and type of their parent
        /// </summary>
        /// <param name="node"></param>
        /// <param name="property"></param>
        public string GetNodeProperty(object node, string property)
        {
            // Nodes that are not ManagedDevice, and property names other than Model, Type and Tab,
            // yield an empty string.
            var ourDevice = node as ManagedDevice;
            if (ourDevice != null)
            {
                var childDevice = ourDevice.Device as ICompositeChildDevice;

                // A child device with a parent shows the parent's model name and family. Tab
                // always comes from the node's own Scene.
                if (childDevice != null && childDevice.ParentDevice != null)
                {
                    switch (property)
                    {
                        case "Model":
                            // get the model of the PARENT !
                            return WDevice.GetDeviceModelName(((WDevice)childDevice.ParentDevice).DeviceModel);
                        case "Type":
                            // get the type of the PARENT !
                            return ((WDevice)childDevice.ParentDevice).DeviceFamily;
                        case "Tab":
                            return ourDevice.Scene;
                    }
                }
                else
                {
                    switch (property)
                    {
                        case "Model":
                            return ourDevice.Model;
                        case "Type":
                            return ourDevice.Type;
                        case "Tab":
                            return ourDevice.Scene;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Compares by UniqueId rather than by reference, across parents and their children. A null
        /// device gives false, and so does any exception thrown during the walk.
        /// </summary>
        public bool IsAttachedToView(ManagedDevice device)
        {
            try
            {
                if (device != null)
                {

                    foreach (ManagedDevice item in Devices)
                    {
                        if (item.UniqueId == device.UniqueId)
                        {
                            return true;
                        }

                        foreach (var child in item.Children)
                        {
                            if (child.UniqueId == device.UniqueId)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch
            {
                return false;
            }

            return false;
        }
        #endregion
    }
}
