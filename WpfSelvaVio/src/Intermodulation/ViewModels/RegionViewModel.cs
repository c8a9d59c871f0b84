/*
 * Wraps a ChTvRegion and copies its name once, so later changes to the region's name aren't
 * reflected.
 */
using System;

namespace Wpf_SelvaVio.Intermodulation.ViewModels
{
    public class RegionViewModel
    {
        public ChTvRegion Region { get; private set; }
        public string Name { get; private set; }

        public RegionViewModel(ChTvRegion region)
        {
            // A null region throws here, before Name reads region.Name.
            Region = region ?? throw new ArgumentNullException(nameof(region));
            Name = region.Name;
        }
    }
}
