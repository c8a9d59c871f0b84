using System.Reactive;
using System.Windows.Controls;
using Common.Extension;
using Norberio.Core.Data;
using Norberio.Core.Extensions;
using SeldeVo.Tasks;
using SeldeVo.Tasks.Extensions;
using SeldeVo.Utility;
using Norberio.Physical;
using Wpf_SelvaVio.Intermodulation.Models;
using ReactiveUI;
using SeldeVo;
using Norberio.Core.Exceptions;
using Norberio.Core.Scales;
using Norberio.Core.Scanner;
using Norberio.Core;
using System.Windows;

namespace Wpf_SelvaVio.Intermodulation.ViewModels
{
  public enum AssignStatus
  {
    /// <summary>
    /// None is zero, so a default status is None. Members are implicit, so inserting one renumbers
    /// those after it.
    /// </summary>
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
