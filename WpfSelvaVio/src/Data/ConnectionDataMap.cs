using SeldeVo;
using Norberio.Physical;
using System.ServiceModel;
using Wpf_SelvaVio.ViewModels;
using Wpf_SelvaVio.Plugin;
using System.IO.Compression;
using Ionic.Zip;

namespace Wpf_SelvaVio.Data
{
}
