using System;
using System.Collections.Generic;
using System.Linq;
using Norberio.Protocol;

namespace SeldeVo.MRK9x0
{
    /// <summary>
    /// An MRK950/MRK960 rack. The connection is the rack's, its system interface (SiProc) is the
    /// main processor, and the receiver modules of the interface's real-time device list are the
    /// devices. A browse reads the system interface, then its device list, then browses every
    /// module in the same mode; RackBuilt is raised when the last module is browsed.
    /// </summary>
    public class Rack : ConnectionDevice, WRack
    {
        /// <summary>
        /// The system interface is the rack's main unit, which answers at address 0 as the main
        /// unit of the other racks does.
        /// </summary>
        private const byte SI_AD = 0;

        private readonly Dictionary<byte, MRK9x0> _modules = new Dictionary<byte, MRK9x0>();
        private bool _readingDevices;
        private int _modulesToBrowse;

        public event EventHandler RackBuilt;

        public List<WDevice> Devices { get; } = new List<WDevice>();

        public BrowseData BrowseData => _mainProc.BrowseData;

        public Rack()
        {
            _mainProc = new SiProc(this, SI_AD, Device.MrkSiT);
            _mainProc.BrowseCompleted += OnSiBrowseCompleted;
            _mainProc.DataChanged += OnSiDataChanged;
            InitMainProcessor();
            // The modules hear the rack's link after the system interface.
            _devConnMgr.RxMsg += OnModuleRxMsg;
            // The modules talk over the rack's link: they take its sender on every open and close.
            ConnectionOpened += (s, e) => SetModulesSender();
            ConnectionClosed += (s, e) => SetModulesSender();
        }

        private void OnSiBrowseCompleted(object sender, EventArgs e)
        {
            if (BrowseData.Browsed)
            {
                _readingDevices = true;
                ((SiProc)_mainProc).SendCmd_ReadAutostatusSi();
            }
        }

        /// <summary>
        /// A module keeps its object from one build to the next, so whoever holds it keeps a
        /// device of the rack.
        /// </summary>
        private void OnSiDataChanged(object sender, Msg.DataChangedEventArgs e)
        {
            if (!_readingDevices || e.Command != (byte)NETv2Msg.Cmd.AUTOSTATUS_SI)
            {
                return;
            }
            _readingDevices = false;
            Devices.Clear();
            foreach (byte ad in ((SiProc)_mainProc).RealTimeDevices)
            {
                if (!_modules.TryGetValue(ad, out MRK9x0 module))
                {
                    module = new MRK9x0(this, ad);
                    module.MainProcessor.BrowseCompleted += OnModuleBrowseCompleted;
                    _modules.Add(ad, module);
                }
                Devices.Add(module);
            }
            _modulesToBrowse = Devices.Count;
            if (_modulesToBrowse == 0)
            {
                RackBuilt?.Invoke(this, EventArgs.Empty);
                return;
            }
            foreach (WDevice module in Devices.ToList())
            {
                module.MainProcessor.Sender = _mainProc.Sender;
                module.Browse(BrowseData.Mode, BrowseData.Password);
            }
        }

        private void SetModulesSender()
        {
            foreach (MRK9x0 module in _modules.Values)
            {
                module.MainProcessor.Sender = _mainProc.Sender;
            }
        }

        private void OnModuleBrowseCompleted(object sender, EventArgs e)
        {
            if (((Processor)sender).BrowseData.Browsed && _modulesToBrowse > 0 && --_modulesToBrowse == 0)
            {
                RackBuilt?.Invoke(this, EventArgs.Empty);
            }
        }

        private void OnModuleRxMsg(object sender, Msg.MsgEventArgs e)
        {
            foreach (MRK9x0 module in _modules.Values)
            {
                if (module.MainProcessor.HandleRxMsg(e.Message))
                {
                    break;
                }
            }
        }
    }
}
