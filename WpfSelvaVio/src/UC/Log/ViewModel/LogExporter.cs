using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using Common.Extension;
using Microsoft.Win32;
using Log.Core;
using Logging;
using ReactiveUI.Fody.Helpers;
using Norberio.Core;
using Norberio.Core.Data;
using Norberio.Core.Network;
using SeldeVo.DataTypes;
using Wpf_SelvaVio.UC.Log.ViewModel;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;
using Point = System.Drawing.Point;
using System.Reactive.Concurrency;

namespace Wpf_SelvaVio.UC.Log.ViewModel
{
}
