/*
 * Extension method that reorders an ObservableCollection in place by key, clearing it and then
 * re-adding its items in sorted order.
 */
using System;
using System.Collections.Generic;
using System.Linq;







using SeldeVo;
using Norberio.Physical;

using System.Collections.ObjectModel;


using System.Windows;
using Wpf_SelvaVio;
using System.Windows.Controls;
using MahApps.Metro.IconPacks;
using Norberio.Protocol;

namespace Wpf_SelvaVio
{
    public static class ObservableCollection
    {
        public static void Sort<TSource, TKey>(
            this System.Collections.ObjectModel.ObservableCollection<TSource> source, Func<TSource, TKey> keySelector)
        {
            // ToList materializes the ordering before Clear. Without it, the lazy OrderBy would
            // enumerate an already emptied collection.
            List<TSource> sorted = source.OrderBy(keySelector).ToList();
            source.Clear();
            foreach (TSource sortedItem in sorted)
            {
                source.Add(sortedItem);
            }
        }
    }
}
