using Ionic.Zip;

namespace SeldeVo.FwUpgrade
{
}
