/*
 * Data-list configuration made of a parameter address and a target, both filled from the same XML
 * root by Load.
 */
using Brarolio.Core.DataList.Configuration;
using System.Xml.Linq;

namespace Brarolio.Core.DataList
{
    public class DataListConfiguration
    {
        public ParameterAddress ParameterAddress
        {
            get;
            private set;
        }

        public Target Target
        {
            get;
            private set;
        }

        public DataListConfiguration()
        {
            ParameterAddress = new ParameterAddress();
            Target = new Target();
        }

        /// <summary>
        /// Passes the same root element to both parts, ParameterAddress first; an exception from it
        /// stops Target from loading.
        /// </summary>
        public void Load(XElement root)
        {
            ParameterAddress.Load(root);
            Target.Load(root);
        }
    }
}
