/*
 * Base for channel-memory group and channel combo items. Derived view models call UpdateStatus
 * with an item's hidden and locked flags, and it sets the status brush from application resources
 * and decides whether the item can be selected.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media;
using Norberio.Common;
using static SeldeVo.ChMem;
using Wpf_SelvaVio.ViewModels;

namespace Wpf_SelvaVio.Plugin.ViewModels
{
    public class ChMemGroupChannelViewModelBase : ComboBoxItemViewModel
    {
        #region Properties

        [Reactive]
        public SolidColorBrush Status { get; protected set; }

        #endregion
        #region Constructors

        /// <summary>
        /// Starts with value 0 and empty text. Derived constructors overwrite both.
        /// </summary>
        public ChMemGroupChannelViewModelBase() : base(0, "")
        { }

        #endregion

        #region Public Functions

        /// <summary>
        /// Hidden takes precedence. Hidden and locked gives the hidden brush and a non-selectable
        /// item, while locked alone gives the locked brush and stays selectable.
        /// </summary>
        protected void UpdateStatus(bool isHidden, bool isLocked)
        {
            bool selectable = true;

            if (isHidden)
            {
                Status = (SolidColorBrush)Application.Current.Resources["ChMemHiddenBrush"];
                selectable = false;
            }
            else if (isLocked)
            {
                Status = (SolidColorBrush)Application.Current.Resources["ChMemLockedBrush"];
            }
            else
            {
                Status = (SolidColorBrush)Application.Current.Resources["ChMemFreeBrush"];
            }

            IsSelectable = selectable;
        }

        #endregion
    }
}
