/*
 * Two-value choice of first command: Id is 0, Open is 1.
 */
namespace SeldeVo
{
    public enum InquireFirstCommand
    {
        Id, Open
    }
}
