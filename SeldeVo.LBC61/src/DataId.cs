/*
 * Numeric IDs for the data list: the user domain is 0, and UserBasic lists that domain's parameter
 * IDs, which Proc casts to uint as keys into its Parameters table.
 */
using Norberio.Common;

namespace SeldeVo.LBC61
{
    public class DataId
    {
        public enum DomainId
        {
            USER = 0x00,
        }

        public class UserBasic
        {
            public const int DOMAIN_ID = (int)DataId.DomainId.USER;

            public enum UserId
            {
                NAME    = 0x00,     //INT
                MAC_AD  = 0x80,     //STRING
                DHCP    = 0x81,     //INT
                STATIC_IP   = 0x82, //STRING
                SUB_NET     = 0x83, //STRING
            }
        }
    }
}
