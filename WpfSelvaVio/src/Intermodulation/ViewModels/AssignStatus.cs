/*
 * Lists states of an assignment and its write: invalid variants, ready, writing, success and
 * failure. None is the zero default.
 */
using System.Reactive;
using System.Windows.Controls;
using Norberio.Physical;
using Wpf_SelvaVio.Intermodulation.Models;
using ReactiveUI;
using SeldeVo;
using System.Windows;

namespace Wpf_SelvaVio.Intermodulation.ViewModels
{
  public enum AssignStatus
  {
    None,
    AssignInvalid,
    PartialAssignInvalid,
    AssignInvalidForInFilter,
    ReadyToWrite,
    Writing,
    WriteSuccess,
    WriteFailed,
  }
}
