using Common.Extension;
using Email.Services;
using SeldeVo;

namespace Norberio.Remote
{
}
