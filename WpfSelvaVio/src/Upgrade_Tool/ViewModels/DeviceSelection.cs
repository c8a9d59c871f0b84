/*
 * Pairs a device model with a display name and an upper-cased category for selection lists.
 */
using System;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using SeldeVo;

namespace Wpf_SelvaVio.Upgrade_Tool.ViewModels
{
    public class DeviceSelection
    {
        public WDevice.Device Model { get; private set; }
        public string Name { get; private set; }
        public string Category { get; private set; }

        public DeviceSelection(WDevice.Device model, string category)
        {
            Model = model;
            // NONE gets the label ALL instead of a commercial name.
            if (model == WDevice.Device.NONE)
            {
                Name = "ALL";
            }
            else
            {
                Name = WDevice.GetCommercialName(model);
            }

            // Invariant culture keeps the casing independent of the machine locale; a null
            // category throws.
            Category = category.ToUpperInvariant();
        }
    }
}
