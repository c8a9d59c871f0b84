/*
 * Lets a message sender replace the default action description built by NETv1Msg.GetActionDescr.
 */
namespace Norberio.Protocol
{
    public interface IMsgDescription
    {
        string GetActionDescr(Msg msg,string origdescr = "");
    }
}
