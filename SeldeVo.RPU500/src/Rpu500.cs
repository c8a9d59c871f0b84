/*
 * Creates the Proc, subscribes to its browse completion, initialises it as the main processor,
 * registers it for channel memory and sets the RPU family.
 */
using SeldeVo;
using System;

namespace SeldeVo.RPU500
{
    /// <summary>
    /// V2 Device
    /// </summary>
    public class Rpu500 : ConnectionDevice
    {
        /// <summary>
        /// The class constructor
        /// </summary>
        public Rpu500()
        {
            _mainProc = new Proc(this);

            _mainProc.BrowseCompleted += new EventHandler(OnProcessorBrowseCompleted);
            
            InitMainProcessor();

            ListChMemProc.Add(_mainProc);

            _family = Family.RPU;
        }
    }
}
