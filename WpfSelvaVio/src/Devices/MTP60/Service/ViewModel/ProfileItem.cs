/*
 * Pairs a profile's display name with its integer index in a plain settable data holder.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using Norberio;
using SeldeVo.MTP60;

namespace Wpf_SelvaVio.Devices.MTP60.Service.ViewModel
{
    public class ProfileItem
    {
        public string Name { get; set; }
        public int Index { get; set; }
    }
}
