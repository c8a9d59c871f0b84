using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using Common.Extension;
using Norberio.Core.DeviceDiscovery;
using Norberio.Core.Extensions;
using SeldeVo;
using SeldeVo.Tasks;
using Wpf_SelvaVio.Upgrade_Tool;
using SeldeVo.Tasks.Interfaces;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;
using Wpf_SelvaVio.Properties;
using SeldeVo.XSettings.Setting.Interface;
using SeldeVo.XSettings.Rule;
using SeldeVo.XSettings.Rule.MRK;
using Norberio.Remote;
using Norberio.Core.Scales;
using Norberio.Core;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive.Concurrency;
using System.Net.Sockets;
using System.Security.Authentication;

namespace Wpf_SelvaVio.Upgrade_Tool
{
}
