/*
 * Wraps a channel-memory Group as a combo item with the group index as Value and a display index
 * label. On the main-thread scheduler it keeps the status brush in step with the group's hidden
 * and locked flags. It also mirrors the group name into Name.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Linq.Expressions;
using System.Reactive.Linq;
using Norberio.Common;
using static SeldeVo.ChMem;

namespace Wpf_SelvaVio.Plugin.ViewModels
{
    public class ChMemGroupViewModel : ChMemGroupChannelViewModelBase
    {
        #region Properties

        public string GroupIndexName { get; private set; }

        public Group Group { get; private set; }

        [Reactive]
        public string Name { get; private set; }

        #endregion

        #region Constructors

        public ChMemGroupViewModel(Group group)
        {
            Group = group;
            Value = group.Index;
            // Text is set once from the name. Later renames update Name through the subscription,
            // not Text.
            Text = group.Name;

            GroupIndexName = CreateGroupIndexName(group.Index);

            _disposables.Add(
                this.WhenAnyValue(x => x.Group.IsHidden, x => x.Group.IsLocked)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(x =>
                    {
                        UpdateStatus(x.Item1, x.Item2);
                    }));

            _disposables.Add(
                this.WhenAnyValue(x => x.Group.Name)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(x =>
                    {
                        Name = x;
                    }));
        }

        /// <summary>
        /// 100 becomes "-" and 101 becomes "--". Any other index is zero-padded to at least two
        /// digits, so 7 gives "07" and 123 gives "123".
        /// </summary>
        private static string CreateGroupIndexName(int index)
        {
            switch (index)
            {
                case 100:
                    return "-";
                case 101:
                    return "--";
                default:
                    return String.Format("{0:D2}", index);
            }
        }

        #endregion
    }
}
